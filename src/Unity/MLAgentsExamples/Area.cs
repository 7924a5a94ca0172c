/*
 * Base arena class whose ResetArea hook does nothing unless a subclass overrides it.
 */
using UnityEngine;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgentsExamples
{
    public class Area: MonoBehaviour
    {
        public virtual void ResetArea()
        {

        }
    }
}
