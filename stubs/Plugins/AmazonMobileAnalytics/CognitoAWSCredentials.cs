// Stand-in for the AWS SDK's Cognito identity credentials (Amazon.CognitoIdentity.CognitoAWSCredentials): holds nothing, fetches nothing.

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials
    {
        public CognitoAWSCredentials(string accountId, string identityPoolId, string unAuthRoleArn, string authRoleArn, RegionEndpoint region)
        {
        }
    }
}
