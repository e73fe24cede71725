// Stand-in for the inverse-kinematics asset (not the asset): the bike only switches it on and off.
namespace Generics.Dynamics
{
    public class InverseKinematics : UnityEngine.MonoBehaviour { }
}
