/*
 * Physics piece that plays its sparks on hard hits and remembers the last object that entered its
 * trigger.
 */
using UnityEngine;
using TaldaRio;

public class FlipperWidget : Node
{
    public ParticleSystem sparks;

    [HideInInspector]
    public GameObject prize;

    protected override void OnAwake()
    {
        base.OnAwake();
        sparks.renderer.sortingLayerName = "Game popups";
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        
        // In Unity 2D angular velocity is in degrees per second, so only counter-clockwise spins
        // above 140 trigger sparks.
        if (other.gameObject.rigidbody2D.angularVelocity > 140)
            this.sparks.Play();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Overwritten by each entering object, so it holds the most recent one.
        prize = other.gameObject;
    }


}
