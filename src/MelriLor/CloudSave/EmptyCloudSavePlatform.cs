/*
 * Implements the cloud save platform with no effect: initialising and saving do nothing, and
 * loading is a coroutine that yields once and then ends, so callers waiting on it continue next
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MelriLor.Core;
using MelriLor.Core.Storage;

using Debug = UnityEngine.Debug;


namespace MelriLor.CloudSave
{        
    public sealed class EmptyCloudSavePlatform : ACloudSavePlatform
    {
        public EmptyCloudSavePlatform() { }

        public override void Initialise()
        {            
        }

        public override IEnumerator Load()
        {
            yield return null;
        }


        public override void SaveCurrent()
        {
        }
    }
}
