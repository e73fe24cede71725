/*
 * Keeps a fixed pool of random prop prefabs around the bicycle. Start creates PropsToSpawn of them
 * and scatters them over a disc of radius RespawnDist. After that, every frame moves any prop
 * farther than RespawnDist from the bicycle back near that radius. Destroyed props leave the pool.
 */
using System.Linq;
using UnityEngine;

public class PropSpawner : MonoBehaviour
{
    public int PropsToSpawn = 400;
    public float RespawnDist = 500;

    private System.Collections.Generic.List<Prop> spawnedProps = new System.Collections.Generic.List<Prop>();

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < PropsToSpawn; i++)
        {
            var prefab = TrafficSimulation.instance.PropPrefabs[Random.Range(0, TrafficSimulation.instance.PropPrefabs.Count)];
            var newprop = Instantiate(prefab);
            spawnedProps.Add(newprop);
        }
        UpdateProps(Bicycle.instance.transform.position, true);
    }

    public void UpdateProps(Vector3 pos, bool init)
    {
        // Runs backwards so that RemoveAt does not skip entries.
        for (int i = spawnedProps.Count - 1; i >= 0; i--)
        {
            if (spawnedProps[i] == null)
            {
                spawnedProps.RemoveAt(i);
                continue;
            }
            if (!init)
                if (Vector3.Distance(Bicycle.instance.transform.position, spawnedProps[i].transform.position) <= RespawnDist)
                    continue;

            bool valid = false;
            int tryCount = 0;
            Vector3 t = Vector3.zero;
            do
            {
                float angle = Random.value * Mathf.PI * 2;
                float dist;
                // The square root spreads the first scatter evenly by area: with RespawnDist 500,
                // half the props fall within about 354 units, while respawns land between 400 and
                // 500.
                if(init)
                    dist = Mathf.Sqrt(Random.value) * RespawnDist;
                else
                    dist = Random.Range(0.8f, 1f) * RespawnDist;

                t = pos + new Vector3(dist * Mathf.Cos(angle), 0, dist * Mathf.Sin(angle));
                t.y = 0;
                spawnedProps[i].transform.Rotate(Vector3.up, Random.value * 360, Space.Self);
                var results = Physics.RaycastAll(t + Vector3.up * 200, Vector3.down);
                bool failed = false;
                // A spot is rejected if the downward ray from 200 units up hits anything whose
                // name contains "road" in any case, or "Building". After 20 tries the last spot is
                // kept anyway.
                if (results.Any(x => x.collider.gameObject.name.ToLower().Contains("road")) || results.Any(x => x.collider.gameObject.name.Contains("Building")))
                {
                    failed = true;
                }
                valid = !failed;
                tryCount++;
            } while (!valid && tryCount < 20);

            spawnedProps[i].transform.position = t;
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateProps(Bicycle.instance.transform.position, false);
    }
}
