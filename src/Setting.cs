using UnityEngine;

public class Setting : MonoBehaviour
{
    public bool FastTimeScale = true;

    // Start is called before the first frame update
    void Start()
    {
        if (FastTimeScale) {
            // Time scale is global, so every object in the scene runs ten times faster.
            Time.timeScale = 10;
            Debug.Log("time scale is 10");
        }
    }
}
