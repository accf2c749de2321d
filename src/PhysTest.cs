using UnityEngine;
using UnityEngine.SceneManagement;

public class PhysTest : MonoBehaviour
{
    float defaultTimeStep = 0.005f;
    float defaultMaxTimeStep = 0.1f;

    Rigidbody sphereA;
    Rigidbody sphereB;

    // Start is called before the first frame update
    void Start()
    {
        sphereA = GameObject.Find("Sphere A").GetComponent<Rigidbody>();
        sphereB = GameObject.Find("Sphere B").GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Key events are polled once per frame, so each press is seen once however many physics
    /// steps run in that frame.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The physics step and the frame-time cap are scaled with timeScale, so the step count
            // per game second stays the same; at 0.2 the step is 0.001 s.
            Time.timeScale = 0.2f;
            Time.fixedDeltaTime = Time.timeScale * defaultTimeStep;
            Time.maximumDeltaTime = Time.timeScale * defaultMaxTimeStep;
        }
        else if(Input.GetKeyUp(KeyCode.Space))
        {
            Time.timeScale = 1f;
            Time.fixedDeltaTime = Time.timeScale * defaultTimeStep;
            Time.maximumDeltaTime = Time.timeScale * defaultMaxTimeStep;
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            sphereA.AddForce(Vector3.right * 20f, ForceMode.Impulse);
            sphereB.AddForce(Vector3.left * 20f, ForceMode.Impulse);
        }
    }
}
