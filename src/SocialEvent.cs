/*
 * Pairs an event type with characters, each paired with an int.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;

public class SocialEvent
{
    public SocialEventType Type;
    public List<Tuple<Character, int>> Characters;
}
