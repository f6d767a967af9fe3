// Stand-in for the AWS SDK for Unity's start-up component (Amazon.UnityInitializer): a component that only records that it exists.
using UnityEngine;

namespace Amazon
{
    public class UnityInitializer : MonoBehaviour
    {
        public static UnityInitializer Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
    }
}
