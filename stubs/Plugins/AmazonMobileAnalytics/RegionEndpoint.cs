// Stand-in for the AWS SDK's service region (Amazon.RegionEndpoint): a named value, nothing is contacted.

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

        private readonly string m_systemName;

        private RegionEndpoint(string systemName)
        {
            m_systemName = systemName;
        }

        public override string ToString()
        {
            return m_systemName;
        }
    }
}
