/*
 * Spins a rigidbody wheel with the arrow keys and feeds its spin to a motion shader. The up key
 * adds negative torque about local x, and the down key adds positive torque. The spin is divided
 * by 100, clamped to plus or minus 0.25, and written to _MotionAmount. For example, an angular
 * velocity x of -40 gives 0.4, which is clamped to 0.25.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    private static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    public float acceleration;

    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raises the spin limit so that the wheel can reach the speeds the shader range expects.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0, 0), ForceMode.Acceleration);
        else if (Input.GetKey(KeyCode.DownArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0, 0), ForceMode.Acceleration);

        var r = (-m_Rigidbody.angularVelocity.x) / 100f;

        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(r, -0.25f, 0.25f));
        }
    }
}
