/*
 * Shows the indices chosen in two dropdowns in a text label when OnButtonClick runs, or an error
 * message if the placeholder dropdown has no selection.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace TMPro.Examples
{
    public class DropdownSample : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text = null;
        [SerializeField]
        private TMP_Dropdown dropdownWithoutPlaceholder = null;
        [SerializeField]
        private TMP_Dropdown dropdownWithPlaceholder = null;

        public void OnButtonClick()
        {
            // Only the placeholder dropdown is checked, and a value of -1 counts as nothing
            // chosen; otherwise the label reads, for example, "0 - 2", with the other dropdown's
            // index first.
            text.text = dropdownWithPlaceholder.value > -1 ?
                "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value :
                "Error: Please make a selection";
        }
    }
}
