using System;
using System.IO;
using UnityEngine;
using Xunit;

// Saves are gzip files in the save folder under Application.persistentDataPath (Steam is not
// running, so the shared saves/ folder is used). The main menu's Continue and Load list them with
// FindSavedGames, and the load screen deletes them with DeleteSave.
[Collection("Engine")]
public class SaveFolderTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string oldFolder = Application.persistentDataPath;

    public SaveFolderTests()
    {
        Application.persistentDataPath = folder;
    }

    public void Dispose()
    {
        Application.persistentDataPath = oldFolder;
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    private static void WriteSave(string saves, string file, int minutesAgo)
    {
        string path = Path.Combine(saves, file);
        File.WriteAllText(path, "save");
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-minutesAgo));
    }

    [Fact]
    public void SavesAreListedNewestFirstAndDeletingOneTakesItOffTheList()
    {
        Assert.Empty(GameData.FindSavedGames());
        string saves = Path.Combine(folder, "saves");
        Directory.CreateDirectory(saves);
        WriteSave(saves, "farm.gz", 60);
        WriteSave(saves, "autosave0.gz", 30);
        WriteSave(saves, "old.json", 1);
        WriteSave(saves, "winter.gz", 5);

        Assert.Equal(new[] { "winter", "autosave0", "farm" }, GameData.FindSavedGames());
        GameData.DeleteSave("autosave0");
        GameData.DeleteSave("nothing");
        Assert.Equal(new[] { "winter", "farm" }, GameData.FindSavedGames());
    }
}
