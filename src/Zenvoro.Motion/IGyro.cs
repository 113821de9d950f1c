/*
 * Exposes gyro state as a read-only view, plus a controllable form that enables it and sets a
 * rotation offset.
 */
using UnityEngine;

namespace Zenvoro.Motion
{
  public interface IGyroStatus {
    bool Enabled { get; }

    bool Running { get; }

    bool Supported { get; }

    Quaternion Attitude { get; }

    Vector3 Gravity { get; }

    Quaternion Rotation { get; }
  }

  public interface IGyro : IGyroStatus {
    bool Enabled { get; set; }

    Quaternion RotationOffset { get; set; }
  }
}
