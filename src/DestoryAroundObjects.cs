/*
 * Deletes any object tagged building or tree that touches or overlaps this object, unless that
 * object has the same parent as this one, so pieces inside one group never clear each other.
 */
using UnityEngine;

public class DestoryAroundObjects : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnCollisionStay(Collision other)
    {
        if (other.gameObject.CompareTag("building")
            || other.gameObject.CompareTag("tree"))
        {
            // Both objects need a parent transform, because the check compares the instance IDs of
            // the two parents.
            if (!other.gameObject.transform.parent.GetInstanceID().Equals(transform.parent.GetInstanceID()))
            {
                Destroy(other.gameObject);
            }
        }
    }

    /// <summary>
    /// This applies the same rule to trigger colliders, which report overlap without a physical
    /// collision.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("building")
            || other.gameObject.CompareTag("tree"))
        {
            if (!other.gameObject.transform.parent.GetInstanceID().Equals(transform.parent.GetInstanceID()))
            {
                Destroy(other.gameObject);
            }
        }
    }
}
