/*
 * Times how long sphere A takes to reach sphere B and then rebound to a wall, under a fixed
 * physics step and optionally in slow motion. Pressing A launches both spheres toward each other
 * and starts the game and real clocks. The first contact with Sphere B reverses both at equal
 * speed and restarts the game clock, and the later contact with Wall A prints both elapsed times.
 * While collided is set, each physics step prints sphere A's speed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PhysTestSphereA : MonoBehaviour
{
    float defaultTimeStep = 0.004f;
    float defaultMaxTimeStep = 1f / 15f;

    Rigidbody sphereA;
    Rigidbody sphereB;
    bool collided;

    float timer;
    float realTimer;
    float speed;

    // Start is called before the first frame update
    void Start()
    {
        // A 0.004 step gives 250 physics steps per second of game time, and the 1/15 cap bounds
        // how much game time one frame may simulate.
        Time.fixedDeltaTime = defaultTimeStep;
        Time.maximumDeltaTime = defaultMaxTimeStep;

        sphereA = gameObject.GetComponent<Rigidbody>();
        sphereB = GameObject.Find("Sphere B").GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Time.timeScale = 0.25f;
            print("Start");
        }
        else if (Input.GetKeyUp(KeyCode.Space))
        {
            Time.timeScale = 1f;
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            timer = Time.fixedTime;
            realTimer = Time.realtimeSinceStartup;
            sphereA.AddForce(Vector3.right * 50f, ForceMode.VelocityChange);
            sphereB.AddForce(Vector3.left * 50f, ForceMode.VelocityChange);
        }
    }

    private void FixedUpdate()
    {
        if (collided)
        {
            speed = sphereA.velocity.magnitude;
            print("Speed: " + speed);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!collided && collision.gameObject.name == "Sphere B")
        {
            // Velocities are zeroed before the VelocityChange pushes, so each sphere ends at
            // exactly 50 away from the other whatever it had on impact.
            gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
            collision.rigidbody.velocity = Vector3.zero;

            gameObject.GetComponent<Rigidbody>().AddForce(Vector3.left * 50f, ForceMode.VelocityChange);
            collision.rigidbody.AddForce(Vector3.right * 50f, ForceMode.VelocityChange);
            collided = true;

            timer = Time.fixedTime - timer;
            print("Ball hit time: " + timer);
            timer = Time.fixedTime;
        }
        else if (collided && collision.gameObject.name == "Wall A")
        {
            timer = Time.fixedTime - timer;
            print("Wall hit time: " + timer);
            realTimer = Time.realtimeSinceStartup - realTimer;
            print("Real time: " + realTimer);
            collided = false;
        }
    }
}
