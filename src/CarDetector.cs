/*
 * When the detector trigger touches the ground, sets the parent agent's reward to -1 and ends its
 * episode, trying a CarAgent first and a CarAgent_01 otherwise.
 */
using UnityEngine;

public class CarDetector : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("ground"))
        {
            if (GetComponentInParent<CarAgent>() != null)
            {
                GetComponentInParent<CarAgent>().SetReward(-1f);
                GetComponentInParent<CarAgent>().EndEpisode();
            }
            else if (GetComponentInParent<CarAgent_01>() != null)
            {
                GetComponentInParent<CarAgent_01>().SetReward(-1f);
                GetComponentInParent<CarAgent_01>().EndEpisode();
            }
        }
    }
}
