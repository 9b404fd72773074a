using System.Collections.Generic;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Reads the base data every game shares (items, tasks, entities, plots, spawners, recipes and
    /// blueprints) from the data files and registers it in the simulation's lookups. The built-in
    /// tasks of BaseTask stay; data tasks join them as tasks characters may choose.
    /// </summary>
    static bool LoadBaseData()
    {
        foreach (BaseItem item in ReadBaseData<List<BaseItem>>("Assets/Data/Items.json"))
        {
            BaseItem.AddItem(item);
        }
        foreach (BaseTask task in ReadBaseData<List<BaseTask>>("Assets/Data/Tasks.json"))
        {
            BaseTask.AllTasksById.Add(task.Id, task);
            BaseTask.PossibleTasks.Add(task);
        }
        foreach (BaseEntity entity in ReadBaseData<List<BaseEntity>>("Assets/Data/Entities.json"))
        {
            BaseEntity.BaseEntityById[entity.Id] = entity;
        }
        BasePlot.BasePlotsById = new Dictionary<long, BasePlot>();
        foreach (BasePlot plot in ReadBaseData<List<BasePlot>>("Assets/Data/Plots.json"))
        {
            BasePlot.BasePlotsById[plot.Id] = plot;
        }
        foreach (BaseSpawner spawner in ReadBaseData<List<BaseSpawner>>("Assets/Data/Spawners.json"))
        {
            BaseSpawner.Add(spawner);
        }
        foreach (Recipe recipe in ReadBaseData<List<Recipe>>("Assets/Data/Recipes.json"))
        {
            Recipe.Add(recipe);
        }
        Blueprint.All = new List<Blueprint>();
        Blueprint.BlueprintsById = new Dictionary<long, Blueprint>();
        foreach (Blueprint blueprint in ReadBaseData<List<Blueprint>>("Assets/Data/Blueprints.json"))
        {
            Blueprint.Add(blueprint);
        }
        return true;
    }

    static T ReadBaseData<T>(string key)
    {
        TextAsset asset = Addressables.LoadAssetAsync<TextAsset>(key).WaitForCompletion();
        return JsonConvert.DeserializeObject<T>(asset.text);
    }
}
