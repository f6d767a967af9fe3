// Stand-in for ironSource's error report (IronSourceError): a plain holder of a failure event's code and description.

public class IronSourceError
{
    private readonly int m_code;
    private readonly string m_description;

    public IronSourceError(int code, string description)
    {
        m_code = code;
        m_description = description;
    }

    public int getCode()
    {
        return m_code;
    }

    public int getErrorCode()
    {
        return m_code;
    }

    public string getDescription()
    {
        return m_description;
    }
}
