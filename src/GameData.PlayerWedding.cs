using UnityEngine;
using SocialSimulator.Data;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// The player's own wedding, on the day of a wedding the player proposed. Run holds the clock
    /// at the wedding's start through its hours; there, in plain play, the wedding dress overlay
    /// asks for the player's outfit. Once one is picked the player wears it and is taken to the
    /// town hall, where the partner waits and the "Wedding" cutscene plays; its end takes the
    /// clock past the wedding's hours (EndCutscene).
    /// </summary>
    void UpdateWedding()
    {
        long today = CurrentSimulation.CurrentTime.GetTotalDay();
        long time = CurrentSimulation.CurrentTime.GetTimeOfDay();
        if (!Weddings.ContainsKey(today) || Weddings[today].Item1 != PlayerCharacter
            || time < ConfigData.SocialParameters.WeddingStartTime || time >= ConfigData.SocialParameters.WeddingEndTime)
        {
            return;
        }
        if (!WeddingDressOverlay.gameObject.activeSelf)
        {
            if (!MenuOpen && !Sleeping && !Fading && !UnloadingScene && CutsceneMode == CutsceneMode.NONE)
            {
                WeddingDressOverlay.Initialize();
            }
            return;
        }
        if (WeddingDressOverlay.Chosen == -1)
        {
            return;
        }
        WeddingDressOverlay.gameObject.SetActive(false);
        _walkingScripts[PlayerCharacter].SpriteReferences.WeddingOverride = WeddingDressOverlay.Chosen;
        Character partner = Weddings[today].Item2;
        partner.CancelTask();
        UnityDestination altar = _atlas.DestinationsBySceneAndName["Section_01_TownHall"]["Wedding_Partner"];
        partner.Location = new UnityLocation()
        {
            Scene = altar.Scene,
            First = altar,
            LastKnownLocation = new SerializableVector3(altar.Position)
        };
        LoadScene("Section_01_TownHall", "Wedding_Player", null, null, "Wedding");
    }
}
