/*
 * Moves a laser bolt forward at a fixed speed and destroys it after lifeTime seconds, or when it
 * touches any collider that is not a drone.
 */
using UnityEngine;

public class LaserProjectile : MonoBehaviour
{
    public float speed = 18f;
    public float lifeTime = 3f;

    void Start()
    {
        Destroy(gameObject, lifeTime);
    }

    void Update()
    {
        transform.position += transform.forward * speed * Time.deltaTime;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<DroneBoid>() != null) return;
        Destroy(gameObject);
    }
}
