/*
 * Plays the Animator states ShutDown, WakeUp and Destroyed when the S, W or D key is pressed;
 * Start replaces any Inspector-assigned Animator with this object's own.
 */
using UnityEngine;

public class AnimContr : MonoBehaviour
{
    public Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        if(Input.GetKeyDown("s"))
        {
            anim.Play("ShutDown");

        }
              
        if(Input.GetKeyDown("w"))
        {
            anim.Play("WakeUp");
        }


        if(Input.GetKeyDown("d"))
        {
            anim.Play("Destroyed");
        }
        
    }


}
