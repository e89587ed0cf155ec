/*
 * Tests pointer and click behaviour of small UI helpers: toolbar tooltips, button label tint and
 * the TextMeshPro dropdown sample. Handlers are called directly with one shared empty
 * PointerEventData rather than through an EventSystem.
 */
using System.Collections.Generic;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UiHelperTests : TestBase
    {
        private static readonly PointerEventData Pointer = new PointerEventData(null);

        private static TMP_Dropdown Dropdown(string name, int value)
        {
            TMP_Dropdown dropdown = Add<TMP_Dropdown>(name);
            // Three options, so valid values run from 0 to 2.
            dropdown.AddOptions(new List<string> { "A", "B", "C" });
            dropdown.value = value;
            return dropdown;
        }

        [Fact]
        public void ToolbarHoverShowsTheLocalizedTooltipAndLeavingHidesIt()
        {
            TextMeshProUGUI tooltip = Add<TextMeshProUGUI>("HoverText");
            tooltip.gameObject.SetActive(false);
            // The tooltip text is chosen by the GameObject's name, so savebutton has an entry and
            // quitbutton shows nothing.
            ButtonHoverHandler save = Add<ButtonHoverHandler>("savebutton", typeof(Button));
            ButtonHoverHandler other = Add<ButtonHoverHandler>("quitbutton", typeof(Button));
            Host.Set(save, "hoverText", tooltip);
            Host.Set(other, "hoverText", tooltip);

            save.OnPointerEnter(Pointer);
            Assert.True(tooltip.gameObject.activeSelf);
            Assert.Equal("存档", tooltip.text);
            save.OnPointerExit(Pointer);
            Assert.False(tooltip.gameObject.activeSelf);

            other.OnPointerEnter(Pointer);
            // Hovering a button with no tooltip entry leaves the shared tooltip hidden.
            Assert.False(tooltip.gameObject.activeSelf);
        }

        [Fact]
        public void ButtonLabelTurnsBlueOnHoverAndBackOnLeaving()
        {
            GameObject button = new GameObject("NewGameButton", typeof(Button));
            TextMeshProUGUI label = new GameObject("Label", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            label.transform.SetParent(button.transform, false);
            label.color = Color.black;
            ButtonTextHover hover = button.AddComponent<ButtonTextHover>();
            // Adding the component finds the child label and resets it from black to white before
            // any hover.
            Assert.Equal(Color.white, label.color);

            hover.OnPointerEnter(Pointer);
            // The exact hover colour is compared, so changing it means changing this test.
            Assert.Equal(new Color(0.5529412f, 0.70980394f, 1f, 1f), label.color);
            hover.OnPointerExit(Pointer);
            Assert.Equal(Color.white, label.color);
        }

        [Theory]
        [InlineData(-1, "Error: Please make a selection")]
        [InlineData(2, "Selected values:\n1 - 2")]
        public void DropdownSampleButtonShowsBothValuesOrTheError(int placeholderValue, string shown)
        {
            DropdownSample sample = Add<DropdownSample>("DropdownSample");
            TextMeshProUGUI text = Add<TextMeshProUGUI>("Text");
            TMP_Dropdown withPlaceholder = Dropdown("DropdownWithPlaceholder", 0);
            // The placeholder is assigned before the value so that -1 can stand for no selection.
            Host.Set(withPlaceholder, "m_Placeholder", Add<TextMeshProUGUI>("Placeholder"));
            withPlaceholder.value = placeholderValue;
            Button button = Add<Button>("Button");
            button.onClick.AddListener(sample.OnButtonClick);
            Host.Set(sample, "text", text);
            Host.Set(sample, "dropdownWithoutPlaceholder", Dropdown("Dropdown", 1));
            Host.Set(sample, "dropdownWithPlaceholder", withPlaceholder);

            button.onClick.Invoke();
            // With values 1 and 2 the text reads 1 - 2; with -1 the error is shown instead.
            Assert.Equal(shown, text.text);
        }
    }
}
