#region using


using UnityEngine;

#endregion using
namespace Zenvoro.Motion
{
  /// <summary>
  /// this class allows for the simulation of the gyro in the Unity editor, to facilitate testing.
  /// while a shift key is held down,
  /// dragging with the mouse button rotates the camera left-right and up-down,
  /// pressing Z sets the forward direction to the current horizontal heading of the gyro rotation,
  /// pressing X resets the rotation offset to "perfectly" forward.
  /// </summary>
  public class SharedGyroEditorController : MonoBehaviour
  {

    #region constants

    /// <summary>
    /// normalize slight differences in axis layout to make sure it behaves in the same orientation.
    /// </summary>
    public bool FlipX, FlipY;

    float GyroRotRateX
    {
      get{ return 1f; }
    }
    float GyroRotRateY
    {
      get{ return 0.01f; }
    }
    Quaternion StandardOffset
    {
      get{ return Quaternion.identity; }
    }

    #endregion

    #region fields

    Vector2? initialMP;
    Vector3 initialFwd;

    #endregion

    #region Unity methods
    void Awake()
    {
      // Outside the editor the simulator removes itself and leaves the device gyro alone.
      if(Application.isEditor == false)
        Destroy(this);
    }

    void Update()
    {
      if(Application.isEditor == false)
        return;

      var heldKeys = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

      if(heldKeys == false)
      {
        // Releasing shift ends any drag; the next drag starts from a new anchor.
        initialMP = null;
        return;
      }

      // Requires the shared status to also be an IGyro, since RotationOffset must be written.
      var gyro = SharedGyroBridge.SharedStatus as IGyro;
      if(gyro == null)
        return;

      if(Input.GetKeyDown(KeyCode.Z))
      {

        // Keeps only the yaw of the current rotation, so the new forward is level.
        SetRotationOffsetToForwardDir(Quaternion.Euler(0, gyro.Rotation.eulerAngles.y, 0) * Vector3.forward);
        initialMP = null;

      }
      else if(Input.GetKeyDown(KeyCode.X))
      {

        gyro.RotationOffset = StandardOffset;
        SetRotationOffsetToForwardDir(Vector3.forward);
        initialMP = null;

      }
      else if(Input.GetMouseButton(0))
      {
        var mp = (Vector2)Input.mousePosition;
        if(initialMP == null)
        {
          // The first frame of a drag records the anchor position and heading; later frames rotate
          // from that anchor instead of accumulating.
          initialMP = mp;
          initialFwd = gyro.Rotation * Vector3.forward;
        }

        var diff = mp - initialMP.Value;

        var rotX = diff.x * (FlipX == false ? GyroRotRateX : -GyroRotRateX);
        // Example: a 50 px drag adds 50 degrees of yaw horizontally but only 0.5 to the
        // direction's y vertically.
        var rotY = diff.y * (FlipY == false ? GyroRotRateY : -GyroRotRateY);


        var axis = initialFwd;

        // apply left-right rotation
        axis.y = 0;
        axis = Quaternion.Euler(0, rotX, 0) * axis;
        // Vertical drag raises y directly instead of rotating, so the direction is left
        // unnormalised.
        axis.y = initialFwd.y + rotY;


        SetRotationOffsetToForwardDir(axis);


      }
      else
      {
        initialMP = null;
      }
    }
    #endregion

    /// <summary>
    /// change the offset so that it acts as though gyro.rotation.forward lines up with given vector.
    /// </summary>
    void SetRotationOffsetToForwardDir(Vector3 fwd)
    {
      SetRotationOffsetToForwardDir(fwd, Vector3.up);
    }

    void SetRotationOffsetToForwardDir(Vector3 fwd, Vector3 upDir)
    {
      var gyro = SharedGyroBridge.SharedStatus as IGyro;
      if(gyro != null)
        gyro.RotationOffset = Quaternion.LookRotation(fwd, upDir) * StandardOffset;
    }
  }
}
