/*
 * Carries one cross-promotion list entry's game id and link, both set when the entry is built.
 */
using UnityEngine;

public class SyranexCrossPromotionElement : MonoBehaviour
{
    public string Id { get; set; }
    public string Link { get; set; }
}
