using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.Windows;

public class SocialEvent
{
    public SocialEventType Type;
    public List<Tuple<Character, int>> Characters;
}
