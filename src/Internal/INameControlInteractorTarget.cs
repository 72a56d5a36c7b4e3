/*
 * Describes what an interactor needs from a name control: its text box, popup, list box and toggle
 * button, its undefined-value, multiple-selection, read-only and case rules, the resource list and
 * selected text, a lost-focus event, and calls that refresh resources or hand refresh, create and
 * browse to the provider.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.Controls.Internal
{
    internal interface INameControlInteractorTarget : IInputElement
    {
        TextBox InputTextBox { get; }

        Popup ResourcesPopup { get; }

        ListBox ResourcesListBox { get; }
        
        ToggleButton ToggleButton { get; }
        
        bool AllowUndefinedValues { get; }

        MultipleSelectionModes MultipleSelectionMode { get; }
        
        IEnumerable<IONameControlResource> NameResources { get; }
        
        /// <summary>
        /// The only settable member, so the interactor can write chosen text back.
        /// </summary>
        string SelectedText { get; set; }
        
        bool IsReadOnly { get; }
        
        bool IsCaseSensitive { get; }

        event RoutedEventHandler LostFocus;

        Task RefreshNameResourcesAsync();

        void ProviderRefresh();

        void ProviderCreateNew();

        void ProviderBrowse();
    }
}
