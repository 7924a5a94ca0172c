// Stand-in for ML-Agents (Unity.MLAgents, .Sensors, .Policies, .Actuators). No trainer and no
// inference: each fixed step the Academy steps every enabled agent through its Heuristic.
using System.Collections.Generic;
using Unity.Barracuda;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public class EnvironmentParameters
    {
    }

    public class Academy
    {
        static Academy s_Instance;
        readonly List<Agent> m_Agents = new List<Agent>();

        public static Academy Instance => s_Instance ?? (s_Instance = new Academy());

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        internal void Add(Agent agent)
        {
            m_Agents.Add(agent);
        }

        internal void Remove(Agent agent)
        {
            m_Agents.Remove(agent);
        }

        internal void EnvironmentStep()
        {
            foreach (Agent agent in m_Agents.ToArray())
            {
                if (m_Agents.Contains(agent))
                {
                    agent.Step();
                }
            }
        }
    }

    public class Agent : MonoBehaviour
    {
        public int MaxStep;

        bool m_Initialized;
        bool m_EpisodeBegun;
        int m_StepCount;
        float m_Reward;
        float m_CumulativeReward;

        // What the trainer was sent for the last episode that ended.
        public float LastEpisodeReward { get; private set; }

        protected virtual void OnEnable()
        {
            if (!m_Initialized)
            {
                m_Initialized = true;
                Initialize();
            }
            Academy.Instance.Add(this);
        }

        protected virtual void OnDisable()
        {
            Academy.Instance.Remove(this);
        }

        public virtual void Initialize()
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(float[] vectorAction)
        {
        }

        public virtual void Heuristic(float[] actionsOut)
        {
        }

        public void AddReward(float increment)
        {
            m_Reward += increment;
            m_CumulativeReward += increment;
        }

        // Replaces this step's reward.
        public void SetReward(float reward)
        {
            m_CumulativeReward += reward - m_Reward;
            m_Reward = reward;
        }

        public float GetCumulativeReward()
        {
            return m_CumulativeReward;
        }

        public void EndEpisode()
        {
            LastEpisodeReward = m_CumulativeReward;
            m_CumulativeReward = 0;
            m_Reward = 0;
            m_StepCount = 0;
            m_EpisodeBegun = true;
            OnEpisodeBegin();
        }

        public void SetModel(string behaviorName, NNModel model, InferenceDevice inferenceDevice = InferenceDevice.CPU)
        {
            BehaviorParameters parameters = GetComponent<BehaviorParameters>();
            parameters.BehaviorName = behaviorName;
            parameters.Model = model;
            parameters.InferenceDevice = inferenceDevice;
        }

        internal void Step()
        {
            if (!m_EpisodeBegun)
            {
                m_EpisodeBegun = true;
                OnEpisodeBegin();
            }
            CollectObservations(new VectorSensor());
            BehaviorParameters parameters = GetComponent<BehaviorParameters>();
            float[] actions = new float[parameters == null ? 0 : parameters.ActionSpec.NumActions];
            Heuristic(actions);
            OnActionReceived(actions);
            m_Reward = 0;
            m_StepCount++;
            if (MaxStep > 0 && m_StepCount >= MaxStep)
            {
                EndEpisode();
            }
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        readonly List<float> m_Observations = new List<float>();

        public IReadOnlyList<float> Observations => m_Observations;

        public void AddObservation(float observation)
        {
            m_Observations.Add(observation);
        }

        public void AddObservation(int observation)
        {
            m_Observations.Add(observation);
        }

        public void AddObservation(bool observation)
        {
            m_Observations.Add(observation ? 1 : 0);
        }

        public void AddObservation(Vector3 observation)
        {
            m_Observations.Add(observation.x);
            m_Observations.Add(observation.y);
            m_Observations.Add(observation.z);
        }

        public void AddObservation(IEnumerable<float> observation)
        {
            m_Observations.AddRange(observation);
        }
    }
}

namespace Unity.MLAgents.Policies
{
    public enum InferenceDevice
    {
        CPU
    }

    // The component beside each agent: its behaviour name, the model SetModel gave it and its
    // action count.
    public class BehaviorParameters : MonoBehaviour
    {
        public string BehaviorName;
        public NNModel Model;
        public InferenceDevice InferenceDevice;
        public ActionSpec ActionSpec;
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSpec
    {
        public int NumActions;

        public ActionSpec(int numActions)
        {
            NumActions = numActions;
        }
    }
}
