using Humanizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SocialSimulator.Data;
using Steamworks;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;

public partial class GameData : MonoBehaviour
{
}
