/*
 * Separates read-only compass status from control. Through the control view, callers enable the
 * compass and adjust magnetic and true heading offsets, either by increments or by setting a
 * target heading.
 */
using UnityEngine;
using Zenvoro.Motion;

namespace Zenvoro.Motion
{
  public interface ICompassStatus {
    bool Enabled { get; }

    ICompassInfo LastKnownData { get; }
  }

  public interface ICompassInfo {
  	float MagneticHeading { get; }
  
  	float TrueHeading { get; }

    /// <summary>
    /// Check this before relying on TrueHeading.
    /// </summary>
    bool TrueHeadingAvailable { get; }

    double Timestamp { get; }

    Vector3 RawVector { get; }
  }

  public interface ICompass : ICompassStatus {
    bool Enabled { get; set; }

    float MagneticOffset { get; set; }

    float TrueOffset { get; set; }

    void IncrementMagneticHeadingOffset(float byDegrees);

    void SetMagneticHeadingToValue(float toDegrees);

    void IncrementTrueHeadingOffset(float byDegrees);
  
    void SetTrueHeadingToValue(float toDegrees);
  }
}
