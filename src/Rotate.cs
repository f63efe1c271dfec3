/*
 * Turns this object by Speed degrees about each checked local axis every physics step; at 50 steps
 * per second, 0.025 gives 1.25 degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public bool Forward = true;
    public bool Up;
    public bool Right;
    public float Speed = 0.025f;
    private void FixedUpdate()
    {
        if (Up==true)
        {
            transform.Rotate(Vector3.up, Speed);
        }
        if (Forward == true)
        {
            transform.Rotate(Vector3.forward, Speed);
        }
        if (Right == true)
        {
            transform.Rotate(Vector3.right, Speed);
        }
    }
}
