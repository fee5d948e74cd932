/*
 * Three strip sizes; Medium is an alias sharing Normal's underlying value 1.
 */
using UnityEngine;

namespace GarriTec;

public enum StripSize
{
    Compact,
    Normal,
    Large,
    Medium = Normal,
}
