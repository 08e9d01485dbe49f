/*
 * Exposes an inspector-assigned array of customization prefabs and has no behaviour.
 */
using UnityEngine;

using Object = UnityEngine.Object;

public class SyranexCustomizationManager : MonoBehaviour
{
    #region Class Variables
    public GameObject[] CustomizationPrefabs;

    #endregion

}
