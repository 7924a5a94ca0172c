using UnityEngine;

public class SelfDestory : MonoBehaviour
{
    public float LifeTime = 5f;

    // Start is called before the first frame update
    void Start()
    {
        // The method is found by name, so renaming DestoryItself silently stops the removal.
        Invoke("DestoryItself", LifeTime);
    }

    void DestoryItself()
    {
        Destroy(gameObject);
    }
}
