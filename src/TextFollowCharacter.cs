/*
 * Keeps a UI element's RectTransform at a followed Transform's world position plus a fixed offset.
 */
using UnityEngine;

public class TextFollowCharacter : MonoBehaviour
{
    public Transform characterToFollow; 
    public Vector3 offset; 

    private RectTransform textRectTransform;

    void Start()
    {
        textRectTransform = GetComponent<RectTransform>(); 
    }
    
    /// <summary>
    /// LateUpdate runs after every Update, so the text uses the character's final position for the
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        if (characterToFollow != null)
        {
            Vector3 position = characterToFollow.position + offset;
            textRectTransform.position = position; 
        }
    }
}
