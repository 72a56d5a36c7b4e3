using NationalInstruments.Controls.Primitives;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.Controls.Internal
{
    internal sealed class IONameControlInteractor
    {
        private string _suggestedValue;
        private bool _showingSuggestions;
        /// <summary>
        /// Set to Native around every selection change made by code, so that
        /// HandleListBoxSelectionChanged only copies list choices into the text box when the user
        /// made them.
        /// </summary>
        private readonly ScopedVariable<PropertyChangeSource> _selectionChangeSource = new ScopedVariable<PropertyChangeSource>("Selection Change Source", PropertyChangeSource.User);

        public IONameControlInteractor(INameControlInteractorTarget target) => Target = target;

        public INameControlInteractorTarget Target { get; }

        public void HandleResourceValueUpdated(string newSelectedText)
        {
            if ((Target.InputTextBox != null))
                Target.InputTextBox.Text = newSelectedText;
        }

        public void HandleSelectedTextRejected(string oldValue)
        {
            if (Target.InputTextBox != null)
                Target.InputTextBox.Text = oldValue;
        }

        public void HandleRefreshButtonChecked() => Target.ProviderRefresh();

        public void HandleCreateNewButtonChecked() => Target.ProviderCreateNew();

        public void HandleBrowseButtonChecked() => Target.ProviderBrowse();

        /// <summary>
        /// Checking the toggle while a suggestion pass is running must not replace the filtered
        /// suggestions with the full resource list.
        /// </summary>
        public void HandleToggleButtonChecked()
        {
            if (!_showingSuggestions)
            {
                AsyncHelpers.IgnoreAwait(ShowFullResourcesListAsync(), nameof(HandleToggleButtonChecked));
            }
        }

        /// <summary>
        /// Only rebuilds the list while the drop-down toggle is checked. The selection is taken
        /// from the current SelectedText, and only items still present in the new resource list are
        /// reselected.
        /// </summary>
        public void UpdateResources()
        {
            if ((Target.ToggleButton?.IsChecked.HasValue ?? false) && Target.ToggleButton.IsChecked.Value)
            {
                if (Target.NameResources != null && Target.ResourcesListBox != null)
                {
                    var resources = Target.NameResources.ToList();
                    var selectedResources = NameControlMultipleResourceHelper.ConvertSelectionStringToItems(Target.SelectedText, resources, Target.AllowUndefinedValues, Target.MultipleSelectionMode);
                    var firstResource = selectedResources.FirstOrDefault();

                    // Selection changes below come from code, so the user-selection handler must
                    // ignore them.
                    using (_selectionChangeSource.SetValue(PropertyChangeSource.Native))
                    {
                        Target.ResourcesListBox.ItemsSource = resources;
                        // In single mode a selected name that is no longer among the resources
                        // leaves nothing selected, through the final branch.
                        if(Target.ResourcesListBox.SelectionMode == SelectionMode.Single && resources.Contains(firstResource))
                        {
                            Target.ResourcesListBox.SelectedItem = firstResource;
                        }
                        else if(Target.ResourcesListBox.SelectionMode == SelectionMode.Multiple)
                        {
                            Target.ResourcesListBox.SelectedItems.Clear();
                            foreach(var itemToSelect in selectedResources.Where(r => resources.Contains(r)))
                                Target.ResourcesListBox.SelectedItems.Add(itemToSelect);
                        }
                        else
                        {
                            Target.ResourcesListBox.UnselectAll();
                        }
                    }
                }
            }
        }

        public void HandleToggleButtonUnChecked() => HideSuggestions();

        /// <summary>
        /// Nudging the offset forward and back forces the open popup to be placed again after the
        /// text box resizes, with no net change in position.
        /// </summary>
        public void HandleTextBoxSizeChanged()
        {
            if (Target.ResourcesPopup?.IsOpen ?? false)
            {
                // There is a problem with the font and the textbox measuring itself. This is a hack workaround until we figure out a better solution.
                Target.ResourcesPopup.HorizontalOffset++;
                Target.ResourcesPopup.HorizontalOffset--;
            }
        }

        /// <summary>
        /// Commits the typed text before closing the popup, so a value typed but never confirmed
        /// with Enter is still kept.
        /// </summary>
        public void HandleValueInputKeyboardLostFocus()
        {
            if (Target.InputTextBox != null && Target.SelectedText != Target.InputTextBox.Text)
                Target.SelectedText = Target.InputTextBox.Text;

            HideSuggestions();
        }

        public void HandleIsKeyboardFocusWithinChanged(bool isKeyBoardFocusWithin)
        {
            // When we lose focus (i.e. clicking away on something outside of the name control we still need to ensure
            // that the value text box is getting the proper selected text.
            if (!isKeyBoardFocusWithin && Target.InputTextBox != null && Target.SelectedText != Target.InputTextBox.Text)
                Target.SelectedText = Target.InputTextBox.Text;
            // Also need to hide the drop down if the drop-down loses focus entirely. If something else in the control other than
            // the suggest value text box or the toggle button has focus, we need to close the drop down. We don't want to close it on an
            // actual deactivation event, because that happens when we use modal dialogs to browse/create due to the sync blocking commands.
            // So instead we check to see if the KeyboardFocus is within with regard to the target - if not, we close the dropdown.
            if (!isKeyBoardFocusWithin && (Target.ResourcesPopup?.IsOpen ?? false))
            {
                var keyboardFocusDependencyObj = Keyboard.FocusedElement as DependencyObject;
                // Focus that moved somewhere else inside this control, such as the list or toggle,
                // keeps the popup open. Only focus outside the control, or no focused element,
                // closes it.
                if (keyboardFocusDependencyObj == null || !((Visual)Target).IsAncestorOf(keyboardFocusDependencyObj))
                {
                    HideSuggestions();
                }
            }
        }

        /// <summary>
        /// ShowFullResourcesListAsync captures the mouse to the control's subtree. A click that
        /// reaches the control itself while it holds capture is treated as a click outside the
        /// list, so the popup closes and the event is reported handled.
        /// </summary>
        public bool HandleMouseDown(object originalSource)
        {
            if (Mouse.Captured == Target && originalSource == Target)
            {
                HideSuggestions();
                return true;
            }

            return false;
        }

        public void HandleListBoxSelectionChanged()
        {
            if (_selectionChangeSource.Value == PropertyChangeSource.User)
            {
                if (Target.InputTextBox is TextBox textBox && Target.ResourcesListBox is ListBox resourcesListBox && Target.ToggleButton != null)
                {
                    // In multiple mode, disabled items are left out of the selection string, and
                    // the popup stays in multi-select use until HideSuggestions. In single mode
                    // the toggle is unchecked at once.
                    if (AllowMultipleSelection)
                    {
                        if (resourcesListBox.SelectedItems != null)
                        {
                            var newString = NameControlMultipleResourceHelper.ConvertItemsToSelectionString(resourcesListBox.SelectedItems.OfType<IONameControlResource>().Where(x=>x.Enabled).ToList(), Target.MultipleSelectionMode);
                            textBox.Text = newString;
                            textBox.SelectAll();
                        }
                    }
                    else
                    {
                        var selectedResource = resourcesListBox.SelectedItem as IONameControlResource;
                        textBox.Text = selectedResource != null ? selectedResource.Text : resourcesListBox.SelectedItem as string;
                        textBox.SelectAll();
                        Target.ToggleButton.IsChecked = false;
                    }

                    HideSuggestions();
                    // Runs after HideSuggestions so the committed value is the text written above.
                    Target.SelectedText = textBox.Text;
                }
            }
        }

        /// <summary>
        /// Key-up drives autocompletion. Interaction keys are skipped because the preview key-down
        /// handlers already acted on them.
        /// </summary>
        public async Task HandleValueInputKeyUpAsync(Key inputKey)
        {
            if ((Target.IsReadOnly || Target.InputTextBox == null) || IsInteractionKey(inputKey))
            {
                return;
            }

            // Grab the index variables before hiding our current suggested value.
            GetCurrentResourceText(out var beforeText, out var afterText, out var startPosition, out var endPosition);
            var textBox = Target.InputTextBox;
            var thisCaretIndex = textBox.CaretIndex;
            // If our caret index is line up with the ending resources text position - then we're at the end of the line, and we can be sure that we
            // can perform a value replacement of the suggested text. The second condition is explicit when we're dealing with filtered resources - if
            // our beginning and ending positions match then there is no more text to the right of our caret position, and if they don't, there is an extra
            // item because a filter will select only the part of the resource that is being replaced.
            if (thisCaretIndex == endPosition || string.IsNullOrEmpty(afterText) || (textBox.SelectionLength == afterText.Length && textBox.SelectionStart == thisCaretIndex))
            {
                // If the user is backspacing or deleting, we need to clear the last selection and show all items without the filter.
                // If the user is typing a key, we need to filter the suggested values box and auto-complete the text.
                var removingText = IsTextRemovalKey(inputKey);

                // Don't filter if we're backspacing, but we still want to populate all resources
                // so we can suggest with the given beforeText.
                await ShowSuggestionsAsync(beforeText, startPosition, removingText);

                // Update our suggested value if we are typing, and there is an actual item to type to.
                /// Updates our suggested value from our current Text (must happen after <see cref="ShowSuggestionsAsync"/> sets suggested value to null).
                if (!removingText && !string.IsNullOrEmpty(textBox.Text))
                {
                    // Runs after ShowSuggestionsAsync, which may have just picked a new
                    // _suggestedValue. It only completes when that value starts with the typed
                    // prefix.
                    TryUpdateCurrentSuggestionFromBeginning(textBox, beforeText, thisCaretIndex, endPosition);
                }
            }
            else
            {
                HideSuggestions();
            }
        }

        /// <summary>
        /// Keys consumed by the preview key-down handlers for navigation, accepting and resetting,
        /// which must not start a new suggestion pass.
        /// </summary>
        private static bool IsInteractionKey(Key key)
        {
            switch (key)
            {
                case Key.Enter:
                case Key.Escape:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Left and Right are swallowed so the list does not move its own focus. Up and Down skip
        /// disabled entries by way of the computed delta.
        /// </summary>
        public bool HandleListBoxPreviewKeyDown(Key inputKey)
        {
            switch (inputKey)
            {
                case Key.Up:
                case Key.Down:
                    var delta = GetSelectionMoveDeltaForInputKey(inputKey, Target.ResourcesListBox.SelectedIndex, Target.ResourcesListBox.Items);
                    MoveListBoxSelection(delta);
                    return true;
                case Key.Left:
                case Key.Right:
                    return true;
                case Key.Enter:
                    HideSuggestions();
                    return true;
                case Key.Escape:
                    // Escape throws away the edited text and restores the last committed value.
                    Target.InputTextBox.Text = Target.SelectedText;
                    HideSuggestions();
                    return true;
            }

            return false;
        }

        public bool HandleValueInputPreviewKeyDown(Key inputKey, Key systemKey)
        {
            if (Target.IsReadOnly)
            {
                return false;
            }

            var handled = false;
            if (inputKey == Key.Up || inputKey == Key.Down)
            {
                if (Target.ResourcesPopup is { IsOpen: true })
                {
                    var delta = GetSelectionMoveDeltaForInputKey(inputKey, Target.ResourcesListBox.SelectedIndex, Target.ResourcesListBox.Items);
                    handled = MoveListBoxSelection(delta);
                }
            }
            else if (IsTextRemovalKey(inputKey) && (Target.ResourcesPopup is { IsOpen: true }))
            {
                var textBox = Target.InputTextBox;
                // Deletes the auto-completed tail that is selected, and marks the key handled so
                // the default action does not also delete a character.
                if (textBox.SelectionLength > 0)
                {
                    textBox.SelectedText = string.Empty;
                    handled = true;
                }

                // Clearing the suggestion stops the next key-up from completing the text again
                // right after the user removed it.
                _suggestedValue = null;
            }
            else if (inputKey == Key.Enter && (Target.ResourcesPopup is { IsOpen: true }))
            {
                var textBox = Target.InputTextBox;
                if (textBox.SelectionLength > 0)
                {
                    // Accepting a selected completion only moves the caret to the end of the
                    // selection. The text already holds the full suggestion.
                    var newCaretIndex = textBox.SelectionStart + textBox.SelectionLength;
                    textBox.SelectionLength = 0;
                    textBox.CaretIndex = newCaretIndex;

                    Target.SelectedText = textBox.Text;
                }
                else if (_suggestedValue != null)
                {
                    // Replaces only the resource under the caret, keeping the text before and
                    // after it. For example, with text "x,ab", beginning 2 and end -1, the result
                    // is "x," followed by the suggestion, with the caret after it.
                    var beginning = NameControlMultipleResourceHelper.CalculateBeginningOfResourceText(textBox.Text, textBox.CaretIndex, Target.MultipleSelectionMode);
                    var end = NameControlMultipleResourceHelper.CalculateEndOfResourceText(textBox.Text, textBox.CaretIndex, Target.MultipleSelectionMode);

                    var textBeforeResource = beginning != 0 ? textBox.Text.Substring(0, beginning) : string.Empty;
                    var textAfterResource = end != -1 ? textBox.Text.Substring(end) : string.Empty;

                    textBox.Text = textBeforeResource + _suggestedValue + textAfterResource;
                    textBox.CaretIndex = textBeforeResource.Length + _suggestedValue.Length;
                    Target.SelectedText = textBox.Text;
                }
                else
                {
                    Target.SelectedText = textBox.Text;
                }

                HideSuggestions();
                return handled;
            }
            else if (inputKey == Key.Enter)
            {
                if (Target.InputTextBox != null && Target.SelectedText != Target.InputTextBox.Text)
                {
                    Target.SelectedText = Target.InputTextBox.Text;
                }
            }
            else if (inputKey == Key.OemComma && !AllowMultipleSelection)
            {
                handled = true;
            }
            else if (inputKey == Key.System && systemKey == Key.Down && Target.ToggleButton != null)
            {
                // Alt + Down is traditionally used to show suggestions in a drop-down combo-box. We'll lightly copy that behavior to show all of our values.
                Target.ToggleButton.IsChecked = true;
                handled = true;
            }
            else if (inputKey == Key.Escape)
            {
                // If we press escape inside of the text box, we want to reset the text to its existing value (we don't modify the value unless we copy from our selection).
                Target.InputTextBox.Text = Target.SelectedText;
                HideSuggestions();
                return handled;
            }

            return handled;
        }

        /// <summary>
        /// Returns the step from the current index to the nearest enabled entry in the key's
        /// direction, or 0 if there is none. Disabled and non-resource items are counted but
        /// skipped. For example, with index 1 and items 2 and 3 disabled but item 4 enabled, Down
        /// gives 3. An index of -1 makes Down start at item 0.
        /// </summary>
        internal static int GetSelectionMoveDeltaForInputKey(Key inputKey, int currentSelectedIndex, IList resources)
        {
            // Default - stay on the same spot.
            var delta = 0;
            if (inputKey == Key.Down)
            {
                for (var i = currentSelectedIndex + 1; i < resources.Count; i++)
                {
                    delta++;
                    if (resources[i] is IONameControlResource resource && resource.Enabled)
                    {
                        return delta;
                    }
                }
            }
            else if (inputKey == Key.Up)
            {
                for (var i = currentSelectedIndex - 1; i >= 0; i--)
                {
                    delta--;
                    if (resources[i] is IONameControlResource resource && resource.Enabled)
                    {
                        return delta;
                    }
                }
            }
            return 0;
        }

        internal void HandleValueChangingWasRaised() => HideSuggestions();

        // Below are a list of helper methods for interacting with text.

        private static bool IsTextRemovalKey(Key key)
        {
            return key == Key.Back || key == Key.Delete;
        }

        /// <summary>
        /// Finds the bounds of the resource the caret is in. beforeCaretText runs from its start to
        /// the caret. afterText runs from the caret to its end, or to the end of the text when the
        /// end position is not positive. Without a text box, everything comes back empty or zero.
        /// </summary>
        private void GetCurrentResourceText(out string beforeCaretText, out string afterText, out int startPosition, out int endPosition)
        {
            if (Target.InputTextBox != null)
            {
                var textBox = Target.InputTextBox;
                var text = textBox.Text;
                var caretIndex = textBox.CaretIndex;
                var selectionRangeEnd = textBox.SelectionStart + textBox.SelectionLength;

                startPosition = NameControlMultipleResourceHelper.CalculateBeginningOfResourceText(text, caretIndex, Target.MultipleSelectionMode);
                beforeCaretText = text.Substring(startPosition, textBox.CaretIndex - startPosition);

                // The end is measured from the selection end rather than the caret, so a selected
                // auto-completed tail counts as part of the current resource.
                endPosition = NameControlMultipleResourceHelper.CalculateEndOfResourceText(text, selectionRangeEnd, Target.MultipleSelectionMode);

                if (endPosition > 0)
                {
                    afterText = text.Substring(caretIndex, endPosition - caretIndex);
                }
                else
                {
                    afterText = text.Substring(caretIndex);
                }
            }
            else
            {
                beforeCaretText = afterText = string.Empty;
                startPosition = endPosition = 0;
            }
        }

        private void TryUpdateCurrentSuggestionFromBeginning(TextBox textBox, string filterText, int caretIndex, int endPosition)
        {
            if (_suggestedValue != null && _suggestedValue.StartsWith(filterText, StringComparison.OrdinalIgnoreCase))
            {
                TryUpdateCurrentSuggestionCore(textBox, filterText, caretIndex, endPosition, 0);
            }
        }

        /// <summary>
        /// Unlike the FromBeginning variant, the filter may match anywhere inside the suggestion.
        /// The match index becomes the selection offset.
        /// </summary>
        private void TryUpdateCurrentSuggestion(TextBox textBox, string filterText, int caretIndex, int endPosition)
        {
            if (_suggestedValue != null)
            {
                // Start with the string that comes after our caret (all text from 0 to caretIndex is what the user typed in)
                var suggestedFilterIndex = _suggestedValue.IndexOf(filterText, StringComparison.OrdinalIgnoreCase);
                TryUpdateCurrentSuggestionCore(textBox, filterText, caretIndex, endPosition, suggestedFilterIndex);
            }
        }

        /// <summary>
        /// Writes the suggestion over the current resource and selects the part not yet typed, so
        /// the next typed key replaces it. For example, with text "ab", caret 2, filter "ab",
        /// suggestion "abcd", start 0 and end -1, the text becomes "abcd" and "cd" is selected,
        /// starting at 2 with length 2.
        /// </summary>
        private void TryUpdateCurrentSuggestionCore(TextBox textBox, string filterText, int caretIndex, int endPosition, int start)
        {
            // If we already have a suggested value and the filter index is != -1, it is possible to complete the auto-text.
            if (!string.IsNullOrEmpty(_suggestedValue) && start != -1)
            {
                // We know that our length of the filter is the index where the selection should start, and the length of the suggested value minus what was already selected is the selection length
                var entirety = textBox.Text;
                if (endPosition == -1)
                {
                    // caretIndex minus the filter length is where the current resource starts,
                    // because the filter is the text from that start up to the caret.
                    textBox.Text = $"{entirety.GetSubstringOrSpan(0, caretIndex - filterText.Length)}{_suggestedValue}";
                }
                else
                {
                    textBox.Text = $"{entirety.GetSubstringOrSpan(0, caretIndex - filterText.Length)}{_suggestedValue}{entirety.GetSubstringOrSpan(endPosition)}";
                }
                textBox.CaretIndex = caretIndex + start;
                textBox.SelectionStart = caretIndex + start;
                textBox.SelectionLength = _suggestedValue.Length - start - filterText.Length;
            }
        }

        private async Task ShowSuggestionsAsync(string filterText, int position, bool clearSelection)
        {
            // Refreshes resources first. The null checks that follow are made after the await
            // because the inner controls may have gone away during it.
            await Target.RefreshNameResourcesAsync();

            var resources = GetFilteredTextResources(filterText);
            if (resources.Any() && Target.InputTextBox != null && Target.ResourcesPopup != null && Target.ResourcesListBox != null)
            {
                _showingSuggestions = true;
                var rect = Target.InputTextBox.GetRectFromCharacterIndex(position);
                var popup = Target.ResourcesPopup;
                popup.PlacementTarget = Target.InputTextBox;
                popup.PlacementRectangle = rect;
                popup.SetCurrentValue(Popup.IsOpenProperty, true);
                popup.Width = double.NaN;
                popup.Height = double.NaN;

                // Removed first, so the handler is subscribed once however often suggestions show.
                Target.InputTextBox.LostFocus -= OnInputTextBoxLostFocus;
                Target.InputTextBox.LostFocus += OnInputTextBoxLostFocus;

                var listBox = Target.ResourcesListBox;
                using (_selectionChangeSource.SetValue(PropertyChangeSource.Native))
                {
                    // Suggestions always use single selection, which MoveListBoxSelection needs
                    // when it reads SelectedItem as the suggestion. The filtered items are set
                    // before the selection below, which replacing them would otherwise drop.
                    listBox.SelectionMode = SelectionMode.Single;
                    listBox.ItemsSource = resources;

                    if (clearSelection)
                    {
                        listBox.UnselectAll();
                    }
                    else if (string.IsNullOrEmpty(_suggestedValue))
                    {
                        if (!string.IsNullOrEmpty(filterText))
                        {
                            var firstResource = resources.First();
                            listBox.SelectedValue = firstResource;
                            _suggestedValue = firstResource.Text;
                        }
                        else
                        {
                            listBox.UnselectAll();
                        }
                    }
                    else
                    {
                        // A suggestion that no longer passes the filter is replaced with the first
                        // filtered entry, so the list selection and _suggestedValue stay matched.
                        var suggestedIndex = resources.IndexOf(r => r.Text == _suggestedValue);

                        // For invalid suggested value text (because of filters), we need to reset state just like
                        // if we had cleared it at moving selection indices. The exception is if we hit the back delete key -
                        // this still counts as having a valid text value.
                        // Don't clear the suggested value and rely on it's being checked ealier so we don't flash a different suggested value while typing.
                        if (suggestedIndex < 0)
                        {
                            _suggestedValue = null;
                            suggestedIndex = 0;
                            _suggestedValue = resources.FirstOrDefault().Text;
                        }

                        listBox.SelectedIndex = suggestedIndex;
                    }
                }
                _showingSuggestions = false;
            }
            else
            {
                // May happen if inner controls are deactivated (browse is active)
                // but we just started an understand a text changed event is processed (e.g. after a timeout)
                // This will lead to resources != null, but Target.InputTextBox == null.
                HideSuggestions();
            }
        }

        private void OnInputTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (Target.ToggleButton != null) Target.ToggleButton.IsChecked = false;
        }

        private async Task ShowFullResourcesListAsync()
        {
            if (Target.ResourcesListBox == null || Target.InputTextBox == null || Target.ResourcesPopup == null)
            {
                return;
            }

            var listBox = Target.ResourcesListBox;
            // The mode is set before the await so that any selection made later uses the right
            // mode.
            listBox.SelectionMode = AllowMultipleSelection ? SelectionMode.Multiple : SelectionMode.Single;
            
            await Target.RefreshNameResourcesAsync();

            var resources = Target.NameResources?.ToArray() ?? Default<IONameControlResource>.EmptyArray;
            // Subtree capture lets clicks outside the popup reach HandleMouseDown, which closes
            // it.
            Mouse.Capture(Target, CaptureMode.SubTree);

            var popup = Target.ResourcesPopup;
            popup.PlacementTarget = Target.InputTextBox;
            popup.PlacementRectangle = Rect.Empty;
            popup.SetCurrentValue(Popup.IsOpenProperty, true);

            Keyboard.Focus(Target.ResourcesListBox);

            // Setting an empty (zero-Case) TextBox's width to NaN means "auto" i.e. the text box will
            // be given the maximum width allowed. Therefore we must handle this case separately.
            if (resources.IsEmpty())
            {
                // Gives an empty list a fixed minimum size of 25 by 20, or the text box size if
                // larger, instead of auto size.
                popup.Width = Math.Max(Target.InputTextBox.ActualWidth, 25);
                popup.Height = Math.Max(Target.InputTextBox.ActualHeight, 20);
            }
            else
            {
                popup.Width = double.NaN;
                popup.Height = double.NaN;

                // Select all our text so if the user hits backspace our filter is promptly removed.
                Target.InputTextBox.SelectAll();

                // Undefined names are never allowed here, so only existing resources get selected.
                var selectedResources = NameControlMultipleResourceHelper.ConvertSelectionStringToItems(Target.SelectedText, Target.NameResources.ToList(), false, Target.MultipleSelectionMode);

                using (_selectionChangeSource.SetValue(PropertyChangeSource.Native))
                {
                    listBox.ItemsSource = resources;
                    listBox.UnselectAll();
                    
                    if (selectedResources.Count > 0)
                    {
                        if (AllowMultipleSelection)
                        {
                            selectedResources.ForEach(resource => listBox.SelectedItems.Add(resource));
                        }
                        else
                        {
                            listBox.SelectedItem = selectedResources[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call when nothing is open. It always clears _suggestedValue, so the next
        /// suggestion pass starts fresh.
        /// </summary>
        private void HideSuggestions()
        {
            if (Target.ResourcesPopup != null)
            {
                Target.ResourcesPopup.IsOpen = false;
            }

            if (Mouse.Captured == Target || Mouse.Captured == Target.ResourcesListBox)
            {
                // The popup attempts to take mouse capture even if closed. There are WPF bug reports about this, but no solution.
                // Match C++ workaround - take mouse capture to main window, then release. This seems to reset the popup.
                Application.Current.MainWindow.CaptureMouse();
                Application.Current.MainWindow.ReleaseMouseCapture();
            }

            if (Target.ToggleButton != null)
            {
                // Check if it's ever been initialized
                if (!Target.ToggleButton.IsChecked.HasValue || Target.ToggleButton.IsChecked.Value)
                {
                    Target.ToggleButton.IsChecked = false;
                }
            }

            _suggestedValue = null;
        }

        // Returns true if the selection actually changed.
        private bool MoveListBoxSelection(int delta)
        {
            if ((Target.ResourcesListBox == null) || Target.InputTextBox == null)
            {
                return false;
            }

            var listBox = Target.ResourcesListBox;
            var changed = false;
            using (_selectionChangeSource.SetValue(PropertyChangeSource.Native))
            {
                if (delta < 0)
                {
                    if (listBox.SelectedIndex > 0)
                    {
                        listBox.SelectedIndex = Math.Max(listBox.SelectedIndex + delta, 0);
                        changed = true;
                    }
                }
                else if (delta > 0)
                {
                    if (listBox.SelectedIndex < listBox.Items.Count - 1)
                    {
                        listBox.SelectedIndex = Math.Min(listBox.SelectedIndex + delta, listBox.Items.Count - 1);
                        changed = true;
                    }
                }
            }
            
            if (changed)
            {
                GetCurrentResourceText(out string beforeCaret, out string _, out var _, out var end);

                // This relies on the property listBox having its selection mode be SelectionMode.Single.
                _suggestedValue = (listBox.SelectedItem as IONameControlResource).Text;
                TryUpdateCurrentSuggestion(Target.InputTextBox, beforeCaret, Target.InputTextBox.CaretIndex, end);

                listBox.ScrollIntoView(listBox.SelectedItem);
            }

            return changed;
        }

        private StringComparison UsedStringComparison => Target.IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// An empty filter returns every resource, disabled ones included. Otherwise only enabled
        /// resources containing the filter are kept, ordered by the match position, so prefix
        /// matches come first. Case sensitivity follows Target.IsCaseSensitive.
        /// </summary>
        private IEnumerable<IONameControlResource> GetFilteredTextResources(string filterText)
        {
            var resources = Target.NameResources.ToSafeEnumerable();

            if (string.IsNullOrEmpty(filterText))
            {
                return resources;
            }

            var filteredItems = resources.Select(r => new { Resource = r, FilterMatchIndex = r.Text.IndexOf(filterText, UsedStringComparison) }).Where(x => x.Resource.Enabled && x.FilterMatchIndex >= 0).OrderBy(x => x.FilterMatchIndex).Select(x => x.Resource);

            return filteredItems.ToList();
        }

        private bool AllowMultipleSelection => Target.MultipleSelectionMode != MultipleSelectionModes.None;
    }
}
