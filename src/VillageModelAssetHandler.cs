using UnityEngine;

/// <summary>
/// Puts the village model from its bundle into the village scene and finds the environment parts
/// that other behaviours switch.
/// </summary>
public class VillageModelAssetHandler : MonoBehaviour
{
    /// <summary>
    /// Sits on the village model prefab and names its switchable parts.
    /// </summary>
    public class EnvironmentManager : MonoBehaviour
    {
        public GameObject m_SummoningStone;
    }

    public GameObject m_VillageModel { get; private set; }
    public EnvironmentManager m_EnvironmentManager { get; private set; }

    public void InstantiateAssets(GameObject villageModelPrefab)
    {
        m_VillageModel = Instantiate(villageModelPrefab, transform);
        m_EnvironmentManager = m_VillageModel.GetComponentInChildren<EnvironmentManager>();
    }
}
