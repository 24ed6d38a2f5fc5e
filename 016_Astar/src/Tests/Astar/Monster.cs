/*
 * Drives a wandering enemy that chases an agent it spots. Two coroutines started in OnEnable share
 * foundTime and target. LookForAgents raycasts toward each AstarAgent found in Awake and records a
 * sighting. AI alternates random turning and walking, and while IsFound holds it steers at the
 * target and triggers game over on contact.
 */
using AlvoVel.Astar;
using UnityEngine;
using UnityEngine.UI;

public class Monster : MonoBehaviour
{
    public CharacterController agent;
    public float speed;

    public float rspeed = 180f;
    public float rndRotate = 0.5f;
    public float rndRotating = 0.95f;
    public float rndMove = 0.5f;
    public float rndMoving = 0.95f;

    public float hp = 100f;
    public float maxHp = 100f;
    public GameObject hpUI;
    public Image hpImage;

    private float foundTime = 0f;
    /// <summary>
    /// A foundTime of 0 means no sighting. For example, a sighting at t=12 stays found until t=17.
    /// </summary>
    public bool IsFound => foundTime != 0f && Time.time - foundTime < 5f;
    private bool waitFounding;
    private Transform target;

    private AstarAgent[] agents;

    private void Awake()
    {
        agents = FindObjectsOfType<AstarAgent>();
    }

    private void OnEnable()
    {
        StartCoroutine(AI());
        StartCoroutine(LookForAgents());
    }

    private System.Collections.IEnumerator AI()
    {
        while (true)
        {
            // rotate
            if (Random.Range(0f, 1f) < rndRotate)
            {
                // Each frame continues with probability rndRotating, so at 0.95 a turn lasts about
                // 19 frames on average.
                while (Random.Range(0f, 1f) < rndRotating)
                {
                    transform.localEulerAngles += new Vector3(0f, rspeed * Time.deltaTime, 0f);
                    yield return null;
                }
            }

            // move
            if (Random.Range(0f, 1f) < rndMove)
            {
                while (Random.Range(0f, 1f) < rndMoving)
                {
                    agent.Move(transform.forward * speed * Time.deltaTime);
                    agent.Move(Physics.gravity * Time.deltaTime);

                    yield return null;
                }
            }

            if (target)
            {
                while (IsFound)
                {
                    var dir = (target.position - transform.position).ResetY();
                    if (dir.magnitude < 0.5f)
                    {
                        GameOver();
                    }
                    transform.rotation = Quaternion.LookRotation(dir);

                    agent.Move(dir.normalized * (Time.deltaTime * speed));
                    agent.Move(Physics.gravity * Time.deltaTime);

                    if (transform.position.y < 0f) transform.position = transform.position.SetY(0f);
                    yield return null;
                }

                target = null;
                foundTime = 0f;
            }

            yield return new WaitForSeconds(Random.Range(0.1f, 2f));
        }
    }

    private System.Collections.IEnumerator LookForAgents()
    {
        while (true)
        {
            var mPos = transform.position.AddY(0.5f);
            foreach (var agent in agents)
            {
                var tpos = agent.transform.position.AddY(0.5f);
                var dir = tpos - mPos;

                if (dir.magnitude < 5f)
                {
                    // The mask ~0 hits every layer, and the hit must be the agent's own transform,
                    // so any collider in between blocks the sighting.
                    if (Physics.Raycast(new Ray(mPos, dir.normalized), out RaycastHit hit, 5f, ~0) && hit.transform == agent.transform)
                    {
                        // The coroutine then idles until IsFound expires, so foundTime is not
                        // refreshed and a chase lasts 5 seconds from first sight.
                        foundTime = Time.time;
                        target = agent.transform;
                        while (IsFound) yield return null;
                    }
                }
            }

            yield return new WaitForSeconds(Random.Range(0.1f, 2f));
        }
    }

    private void GameOver()
    {
        // Requires a scene object named GameOver whose first child is the panel to show.
        GameObject.Find("GameOver").transform.GetChild(0).gameObject.SetActive(true);
    }
}
