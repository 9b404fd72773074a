/*
 * References for one empty slot; AnimalBoard picks its sprite by house type.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimalBoardEmptyTemplate : MonoBehaviour
{
    public Image AnimalImage;
    public Sprite CowSprite;
    public Sprite ChickenSprite;
}
