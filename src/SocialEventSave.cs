/*
 * Mirrors SocialEvent, with the character of each pair held as an int.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialEventSave
{
    public SocialEventType Type;
    public List<Tuple<int, int>> Characters;
}
