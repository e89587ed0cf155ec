/*
 * Opens the dialogue panel when this object is clicked, provided it is tagged event and
 * CharacterMovement.CheckLineOfSight passes from here to the player. The continue button stays
 * non-interactable until then.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Eventhandler : MonoBehaviour
{
    public CharacterMovement CharactertoMove;
    public GameObject dialoguePanel; // 对话面板
    public TMP_Text nameText;

    public TMP_Text dialogText;
    public Button contiButton;

    void Start()
    {
        contiButton.interactable = false;
    }


    // Update is called once per frame
    void Update()
    {
        

    }

    void OnMouseDown()
    {
        Debug.Log("event collision detected");
        // CheckLineOfSight needs a collider on obstacleLayer along the path and a distance under 7
        // units. Otherwise the click only logs.
        if (CharactertoMove.CheckLineOfSight(transform.position, CharactertoMove.transform.position) && gameObject.CompareTag("event"))
        {
            Debug.Log("event collision detected");

            dialoguePanel.SetActive(true);

            nameText.enabled = true;
            dialogText.enabled = true;
            contiButton.interactable = true;      
        }
    }



}
