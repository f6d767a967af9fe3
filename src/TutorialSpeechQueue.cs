using System.Collections.Generic;

/// <summary>
/// Speech entries come out in the order they were queued.
/// </summary>
public class TutorialSpeechQueue
{
    private Queue<TutorialSpeechData> m_pendingSpeech = new Queue<TutorialSpeechData>();
    
    /// <summary>
    /// Adds a text value to the queue to be displayed
    /// </summary>
    public void QueueText(TutorialSpeechData data)
    {
        m_pendingSpeech.Enqueue(data);
    }

    /// <summary>
    /// Gets the next queued text. Removes the text from the queue.
    /// Returns null if the queue is empty
    /// </summary>
    public TutorialSpeechData PopText()
    {
        if (m_pendingSpeech.Count > 0)
        {
            return m_pendingSpeech.Dequeue();
        }

        return null;
    }
}
