/*
 * Each field is created once, when the class is first used, and every coroutine that yields it
 * shares that instance; a new delay length needs a new field.
 */
using UnityEngine;

/// <summary>Shared WaitForSeconds instances, named by their duration, so coroutines do not allocate.</summary>
public static class WaitCache
{
    public static readonly WaitForSeconds EightHundredths = new WaitForSeconds(0.08f);
    /// <summary>
    /// One fifteenth of a second, about 0.067 seconds.
    /// </summary>
    public static readonly WaitForSeconds Fifteenth = new WaitForSeconds(1f / 15f);
    public static readonly WaitForSeconds Tenth = new WaitForSeconds(0.1f);
    public static readonly WaitForSeconds Half = new WaitForSeconds(0.5f);
    public static readonly WaitForSeconds One = new WaitForSeconds(1f);
    public static readonly WaitForSeconds ThreeAndHalf = new WaitForSeconds(3.5f);
    public static readonly WaitForSeconds Four = new WaitForSeconds(4f);
}
