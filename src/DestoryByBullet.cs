/*
 * When something tagged bullet hits this object, both the bullet and this object are destroyed.
 */
using UnityEngine;

public class DestoryByBullet : MonoBehaviour
{
    private void OnCollisionEnter(Collision other) {
        if (other.gameObject.CompareTag("bullet")) {
            Destroy(other.gameObject);
            Destroy(gameObject);
        }
    }
}
