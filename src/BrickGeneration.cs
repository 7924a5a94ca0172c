/*
 * Spawns a copy of BrickObject at this object's position and rotation about every half second of
 * simulated time, and parents each copy under the scene folder tagged tempfolder.
 */
using UnityEngine;

// 随着时间慢慢加砖.
public class BrickGeneration : MonoBehaviour
{
    public GameObject BrickObject;    // 砖
    [HideInInspector]
    public Transform TempFolder;      // 用于清空场景
    float Counter;

    void Start()
    {
        TempFolder = GameObject.FindGameObjectWithTag("tempfolder").transform;
    }

    private void FixedUpdate()
    {
        CreateBrick();
    }

    // 加砖
    void CreateBrick()
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed step, so the counter tracks physics
        // time; resetting it to 0 drops any leftover above 0.5.
        Counter += Time.deltaTime;

        if (Counter > 0.5f)
        {
            Counter = 0f;

            Transform T = Instantiate(BrickObject, transform.position, transform.rotation).transform;
            T.parent = TempFolder;
        }
    }

}
