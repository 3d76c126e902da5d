using UnityEngine;
using GarlaTo.Common;
using GarlaTo.Modding;

/// <summary>
/// Dummy.
/// </summary>
public class Dummy : BasicTrianga {

}
