using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using NationalInstruments.Controls.Internal;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted;

namespace NationalInstruments.Controls
{
    /// <summary>
    /// A custom ComboBox for specifying IO Names for trigger lines, channels, instruments, etc. in a block diagram.
    /// </summary>
    [TemplatePart(Name = "PART_ResourcesListBox", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_ResourcesPopup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_InputTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_ToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_RefreshButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_CreateNewButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_BrowseButton", Type = typeof(ButtonBase))]
    [CLSCompliant(false)]
    public class IONameControl : Control, IValueControl<string>, ISelectorItemListenerTarget, INameControlInteractorTarget, IInteractiveTemplateOwner
    {
        static IONameControl()
        {
            // The default style is looked up under this type, so the theme must define a style
            // keyed by IONameControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IONameControl), new FrameworkPropertyMetadata(typeof(IONameControl)));
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The previous part is kept so its handlers can be detached when the template is
            // re-applied. This prevents duplicate handlers and keeps the old template from being
            // held in memory.
            var oldResourcesListBox = ResourcesListBox;
            _resourcesListBox = GetTemplateChild("PART_ResourcesListBox") as ListBox;
            InitializeResourcesListBox(oldResourcesListBox, ResourcesListBox);

            _resourcesPopup = GetTemplateChild("PART_ResourcesPopup") as Popup;

            var oldInputTextBox = InputTextBox;
            _inputTextBox = GetTemplateChild("PART_InputTextBox") as TextBox;
            InitializeInputTextBox(oldInputTextBox, InputTextBox);

            var oldToggleButton = ToggleButton;
            _toggleButton = GetTemplateChild("PART_ToggleButton") as ToggleButton;
            InitializeToggleButton(oldToggleButton, ToggleButton);

            var oldRefreshButton = RefreshButton;
            _refreshButton = GetTemplateChild("PART_RefreshButton") as ButtonBase;
            InitializeRefreshButton(oldRefreshButton, RefreshButton);

            var oldCreateNewButton = CreateNewButton;
            _createNewButton = GetTemplateChild("PART_CreateNewButton") as ButtonBase;
            InitializeCreateNewButton(oldCreateNewButton, CreateNewButton);

            var oldBrowseButton = BrowseButton;
            _browseButton = GetTemplateChild("PART_BrowseButton") as ButtonBase;
            InitializeBrowseButton(oldBrowseButton, BrowseButton);

            // The rendered text and guideline parts are optional, and each may be null if the
            // template does not define it.
            InitializeTemplateParts();
        }

        private static readonly DependencyPropertyKey NameResourcesPropertyKey = DependencyProperty.RegisterReadOnly(
            "NameResources",
            typeof(IEnumerable<IONameControlResource>),
            typeof(IONameControl),
            new PropertyMetadata(Enumerable.Empty<IONameControlResource>()));

        /// <summary>
        /// Identifies the <see cref="NameResources"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NameResourcesProperty = NameResourcesPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the list of available name resources.
        /// </summary>
        /// <value>The name resources.</value>
        public IEnumerable<IONameControlResource> NameResources
        {
            get { return (IEnumerable<IONameControlResource>)GetValue(NameResourcesProperty); }
            private set { SetValue(NameResourcesPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the <see cref="SelectedText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.Register(
            "SelectedText",
            typeof(string),
            typeof(IONameControl),
            new PropertyMetadata(String.Empty, SelectedTextChangedShim));

        /// <summary>
        /// Gets or sets the resource name corresponding to the value of the text selected for <see cref="SelectedResource"/>.
        /// </summary>
        /// <value>The resource name corresponding to the value of the text selected for <see cref="SelectedResource"/>.</value>
        public string SelectedText
        {
            get { return (string)GetValue(SelectedTextProperty); }
            set { SetValue(SelectedTextProperty, value); }
        }

        private static void SelectedTextChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IONameControl)d).OnSelectedTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Identifies the <see cref="SelectedResource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedResourceProperty = DependencyProperty.Register(
            "SelectedResource",
            typeof(string),
            typeof(IONameControl),
            new PropertyMetadata(String.Empty, SelectedResourceChangedShim));

        /// <summary>
        /// Gets or sets the selected resource's value for the control.
        /// </summary>
        /// <value>The selected resource's value for the control.</value>
        public string SelectedResource
        {
            get { return (string)GetValue(SelectedResourceProperty); }
            set { SetValue(SelectedResourceProperty, value); }
        }

        private static void SelectedResourceChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IONameControl)d).OnSelectedResourceChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static readonly DependencyPropertyKey CategoryPropertyKey = DependencyProperty.RegisterReadOnly(
            "Category",
            typeof(string),
            typeof(IONameControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Category" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty = CategoryPropertyKey.DependencyProperty;

        /// <summary>
        /// The element displaying the resource category.
        /// </summary>
        /// <value>The resource category.</value>
        public string Category
        {
            get { return (string)GetValue(CategoryProperty); }
            protected set { SetValue(CategoryPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the <see cref="State"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(string),
            typeof(IONameControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the item state of the control.
        /// </summary>
        /// <value>The item state of the control.</value>
        public string State
        {
            get { return (string)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="InstanceData"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InstanceDataProperty = DependencyProperty.Register(
            "InstanceData",
            typeof(InstanceDataDictionary),
            typeof(IONameControl),
            new PropertyMetadata(null, InstanceDataChangedShim));

        /// <summary>
        /// Gets or sets the instance data for a model item instance.
        /// </summary>
        /// <value>The instance data for a model item instance.</value>
        public InstanceDataDictionary InstanceData
        {
            get { return (InstanceDataDictionary)GetValue(InstanceDataProperty); }
            set { SetValue(InstanceDataProperty, value); }
        }

        private static void InstanceDataChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IONameControl)d).OnInstanceDataChanged();
        }

        /// <summary>
        /// Identifies the <see cref="AllowUndefinedValues"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowUndefinedValuesProperty =
            DependencyProperty.Register("AllowUndefinedValues", typeof(bool), typeof(IONameControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether undefined values are allowed.
        /// </summary>
        /// <value><c>true</c> if undefined values are allowed; otherwise, <c>false</c>.</value>
        public bool AllowUndefinedValues
        {
            get { return (bool)GetValue(AllowUndefinedValuesProperty); }
            set { SetValue(AllowUndefinedValuesProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsCaseSensitive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCaseSensitiveProperty =
            DependencyProperty.Register("IsCaseSensitive", typeof(bool), typeof(IONameControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating the editing mode of the text in the input field of the control.
        /// </summary>
        /// <value><c>true</c> if the text is case sensitive; otherwise, <c>false</c>.</value>
        public bool IsCaseSensitive
        {
            get { return (bool)GetValue(IsCaseSensitiveProperty); }
            set { SetValue(IsCaseSensitiveProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ShowUserBrowse"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowUserBrowseProperty =
            DependencyProperty.Register("ShowUserBrowse", typeof(bool), typeof(IONameControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the drop-down has a Browse... button.
        /// </summary>
        /// <value><c>true</c> if the drop-down has a Browse... button; otherwise, <c>false</c>.</value>
        public bool ShowUserBrowse
        {
            get { return (bool)GetValue(ShowUserBrowseProperty); }
            set { SetValue(ShowUserBrowseProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ShowUserRefresh"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowUserRefreshProperty =
            DependencyProperty.Register("ShowUserRefresh", typeof(bool), typeof(IONameControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the drop-down has a Refresh... button.
        /// </summary>
        /// <value><c>true</c> if the drop-down has a Refresh... button; otherwise, <c>false</c>.</value>
        public bool ShowUserRefresh
        {
            get { return (bool)GetValue(ShowUserRefreshProperty); }
            set { SetValue(ShowUserRefreshProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ShowUserCreateResource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowUserCreateResourceProperty =
            DependencyProperty.Register("ShowUserCreateResource", typeof(bool), typeof(IONameControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the drop-down has a Create New... button.
        /// </summary>
        /// <value><c>true</c> if the drop-down has a Create New... button; otherwise, <c>false</c>.</value>
        public bool ShowUserCreateResource
        {
            get { return (bool)GetValue(ShowUserCreateResourceProperty); }
            set { SetValue(ShowUserCreateResourceProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ShowType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowTypeProperty = DependencyProperty.Register(
            "ShowType",
            typeof(bool),
            typeof(IONameControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets a value indicating whether the selected resource is rendered using the element's current Value.
        /// </summary>
        /// <remarks>When used with User Alias configuration, this is used to allow
        /// connectors to render the IONameControl without displaying the selected resource name.</remarks>
        /// <value><c>true</c> if the selected resource is rendered using the element's current value; otherwise, <c>false</c>.</value>
        public bool ShowType
        {
            get { return (bool)GetValue(ShowTypeProperty); }
            set { SetValue(ShowTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="MultipleSelectionMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MultipleSelectionModeProperty = DependencyProperty.Register(
            "MultipleSelectionMode",
            typeof(MultipleSelectionModes),
            typeof(IONameControl),
            new PropertyMetadata(MultipleSelectionModes.None));

        /// <summary>
        /// Gets or sets the MultipleSelectionMode of the control. This defines how multiple resource values are
        /// combined in the SelectedResource, and how the DropDown responds to clicks.
        /// </summary>
        /// <value>The multiple selection mode of the control.</value>
        public MultipleSelectionModes MultipleSelectionMode
        {
            get { return (MultipleSelectionModes)GetValue(MultipleSelectionModeProperty); }
            set { SetValue(MultipleSelectionModeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsDropDownOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            "IsDropDownOpen",
            typeof(bool),
            typeof(IONameControl),
            new PropertyMetadata(false, IsDropDownOpenChangedShim));

        /// <summary>
        /// Gets or sets a value indicating whether or not the drop-down portion of the control is visible.
        /// </summary>
        /// <value><c>true</c> if the drop-down portion of the control is visible; otherwise, <c>false</c>.</value>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        private static void IsDropDownOpenChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IONameControl)d).OnIsDropDownOpenChanged();
        }

        private static readonly DependencyPropertyKey FilteredTextResourcesPropertyKey =
            DependencyProperty.RegisterReadOnly("FilteredTextResources", typeof(IEnumerable<string>), typeof(IONameControl), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="FilteredTextResources" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty FilteredTextResourcesProperty = FilteredTextResourcesPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the filtered text resources.
        /// </summary>
        /// <value>The filtered text resources.</value>
        public IEnumerable<string> FilteredTextResources
        {
            get { return (IEnumerable<string>)GetValue(FilteredTextResourcesProperty); }
            private set { SetValue(FilteredTextResourcesPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsReadOnly" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(IONameControl),
            new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the control is read-only.
        /// </summary>
        /// <value><c>true</c> if the control is read-only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ButtonIcon" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonIconProperty = DependencyProperty.Register(
            nameof(ButtonIcon),
            typeof(NineGridData),
            typeof(IONameControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the icon shown on the button.
        /// </summary>
        /// <value>The button icon.</value>
        public NineGridData ButtonIcon
        {
            get { return (NineGridData)GetValue(ButtonIconProperty); }
            set { SetValue(ButtonIconProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="GlyphIcon" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty GlyphIconProperty = DependencyProperty.Register(
            nameof(GlyphIcon),
            typeof(NineGridData),
            typeof(IONameControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the glyph icon.
        /// </summary>
        /// <value>The glyph icon.</value>
        public NineGridData GlyphIcon
        {
            get { return (NineGridData)GetValue(GlyphIconProperty); }
            set { SetValue(GlyphIconProperty, value); }
        }

        /// <summary>
        /// Initializes the template parts used for rendering.
        /// </summary>
        private void InitializeTemplateParts()
        {
            _renderedTextElement = GetTemplateChild("PART_RenderedTextElement") as RenderedTextElement;
            _categoryTextElement = GetTemplateChild("PART_CategoryTextElement") as RenderedTextElement;
            _renderedGuidelinePanel = GetTemplateChild("PART_RenderedGuidelinePanel") as GuidelinePanel;
        }

        private event EventHandler<ValueChangedEventArgs<string>> _selectedResourceChanged;

        /// <summary>
        /// Occurs when the selected resource changed.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<string>> SelectedResourceChanged
        {
            add { _selectedResourceChanged += value; }
            remove { _selectedResourceChanged -= value; }
        }

        /// <summary>
        /// Raises the <see cref="E:SelectedResourceChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ValueChangedEventArgs<System.String>"/> instance containing the event data.</param>
        protected virtual void OnSelectedResourceChanged(ValueChangedEventArgs<string> e)
        {
            NIValidation.NotNull(NIValidation.GuardParam(e, "e"));

            _selectedResourceChanged?.Invoke(this, e);
        }

        private event EventHandler<ValueChangingEventArgs<string>> _selectedResourceChanging;

        /// <summary>
        /// Occurs before the selected resource changes
        /// </summary>
        public event EventHandler<ValueChangingEventArgs<string>> SelectedResourceChanging
        {
            add { _selectedResourceChanging += value; }
            remove { _selectedResourceChanging -= value; }
        }

        /// <summary>
        /// Raises the <see cref="E:SelectedResourceChanging"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ValueChangingEventArgs<System.String>"/> instance containing the event data.</param>
        protected virtual void OnSelectedResourceChanging(ValueChangingEventArgs<string> e)
        {
            NIValidation.NotNull(NIValidation.GuardParam(e, "e"));

            _selectedResourceChanging?.Invoke(this, e);
        }

        private ListBox _resourcesListBox;

        /// <summary>
        /// The list box displaying the resources.
        /// </summary>
        /// <value>The list box of the IONameControl displaying the resources.</value>
        protected ListBox ResourcesListBox
        {
            get
            {
                return _resourcesListBox;
            }
        }

        private void InitializeResourcesListBox(ListBox oldResourcesListBox, ListBox newResourcesListBox)
        {
            if (oldResourcesListBox != null)
            {
                oldResourcesListBox.SelectionChanged -= OnListBoxSelectionChanged;
                oldResourcesListBox.PreviewKeyDown -= OnListBoxPreviewKeyDown;
            }

            if (newResourcesListBox != null)
            {
                newResourcesListBox.SelectionChanged += OnListBoxSelectionChanged;
                newResourcesListBox.PreviewKeyDown += OnListBoxPreviewKeyDown;
            }
        }

        private Popup _resourcesPopup;

        /// <summary>
        /// Gets the resources popup.
        /// </summary>
        /// <value>The resources popup.</value>
        protected Popup ResourcesPopup
        {
            get
            {
                return _resourcesPopup;
            }
        }

        private TextBox _inputTextBox;

        /// <summary>
        /// The text box where the selected IO Name text is entered.
        /// </summary>
        /// <value>The text box where the selected IO Name text is entered.</value>
        public TextBox InputTextBox
        {
            get
            {
                return _inputTextBox;
            }
        }

        private void InitializeInputTextBox(TextBox oldInputTextBox, TextBox newInputTextBox)
        {
            if (oldInputTextBox != null)
            {
                oldInputTextBox.SizeChanged -= OnValueInputSizeChanged;
                oldInputTextBox.PreviewKeyDown -= OnValueInputPreviewKeyDown;
                oldInputTextBox.KeyUp -= OnValueInputKeyUp;
            }

            if (newInputTextBox != null)
            {
                newInputTextBox.SizeChanged += OnValueInputSizeChanged;
                newInputTextBox.PreviewKeyDown += OnValueInputPreviewKeyDown;
                newInputTextBox.KeyUp += OnValueInputKeyUp;

                // The new text box starts out showing the current SelectedText, because a
                // re-applied template would otherwise come up empty.
                newInputTextBox.Text = SelectedText;
            }
        }

        private ToggleButton _toggleButton;

        /// <summary>
        /// The toggle button with the dropdown arrow.
        /// </summary>
        /// <value>The toggle button with the dropdown arrow.</value>
        protected ToggleButton ToggleButton
        {
            get
            {
                return _toggleButton;
            }
        }

        private void InitializeToggleButton(ToggleButton oldToggleButton, ToggleButton newToggleButton)
        {
            if (oldToggleButton != null)
            {
                oldToggleButton.Checked -= OnToggleButtonChecked;
                oldToggleButton.Unchecked -= OnToggleButtonUnChecked;
            }

            if (newToggleButton != null)
            {
                newToggleButton.Checked += OnToggleButtonChecked;
                newToggleButton.Unchecked += OnToggleButtonUnChecked;
            }
        }

        private ButtonBase _refreshButton;

        /// <summary>
        /// The button that refreshes the list of IO Names.
        /// </summary>
        /// <value>The button that refreshes the list of IO Names.</value>
        protected ButtonBase RefreshButton
        {
            get
            {
                return _refreshButton;
            }
        }

        private void InitializeRefreshButton(ButtonBase oldRefreshButton, ButtonBase newRefreshButton)
        {
            if (oldRefreshButton != null)
            {
                oldRefreshButton.Click -= OnRefreshButtonChecked;
            }

            if (newRefreshButton != null)
            {
                newRefreshButton.Click += OnRefreshButtonChecked;
            }
        }

        private ButtonBase _createNewButton;

        /// <summary>
        /// Button to execute the "Create New..." method on the ExecutionFramework.
        /// </summary>
        /// <value>The create new button.</value>
        protected ButtonBase CreateNewButton
        {
            get
            {
                return _createNewButton;
            }
        }

        private void InitializeCreateNewButton(ButtonBase oldCreateNewButton, ButtonBase newCreateNewButton)
        {
            if (oldCreateNewButton != null)
            {
                oldCreateNewButton.Click -= OnCreateNewButtonChecked;
            }

            if (newCreateNewButton != null)
            {
                newCreateNewButton.Click += OnCreateNewButtonChecked;
            }
        }

        private ButtonBase _browseButton;

        /// <summary>
        /// The button that executes the Browse... method on the ExecutionFramework.
        /// </summary>
        /// <value>The button that executes the Browse... method on the ExecutionFramework.</value>
        protected ButtonBase BrowseButton
        {
            get
            {
                return _browseButton;
            }
        }

        private void InitializeBrowseButton(ButtonBase oldBrowseButton, ButtonBase newBrowseButton)
        {
            if (oldBrowseButton != null)
            {
                oldBrowseButton.Click -= OnBrowseButtonChecked;
            }

            if (newBrowseButton != null)
            {
                newBrowseButton.Click += OnBrowseButtonChecked;
            }
        }

        private bool _refreshingResources;
        private readonly IONameControlInteractor _interactor;
        private IEnumerable<IONameControlResource> _cachedResources;
        private bool _asyncCallOutstanding;
        private GuidelinePanel _renderedGuidelinePanel;
        private RenderedTextElement _renderedTextElement;
        private RenderedTextElement _categoryTextElement;
        private readonly ScopedVariable<PropertyChangeSource> _selectedResourceChangeSource =
            new ScopedVariable<PropertyChangeSource>("SelectedResourceChangeSource", PropertyChangeSource.Undefined);

        /// <summary>
        /// The size of the icon used by the control.
        /// </summary>
        protected NameControlIconSize NameControlIconSize { get; set; } = NameControlIconSize.Small;

        /// <summary>
        /// Initializes a new instance of the <see cref="IONameControl"/> class.
        /// </summary>
        public IONameControl()
        {
            _interactor = new IONameControlInteractor(this);
        }

        /// <summary>
        /// Gets or sets the name provider proxy.
        /// </summary>
        /// <value>The name provider proxy.</value>
        public INameControlProviderProxy Provider
        {
            get { return NameControlProviderRuntimeHelper.GetNameProviderProxy(this); }
            set { NameControlProviderRuntimeHelper.SetNameProviderProxy(this, value); }
        }

        void INameControlInteractorTarget.ProviderRefresh()
        {
            if (Provider != null)
            {
                // The provider is told to refresh before the list is fetched again. The fetch
                // happens only if the provider then reports changed resources or no cache exists
                // yet.
                Provider.Refresh(InstanceData);
                RefreshNameResourcesAsync().IgnoreAwait();
            }
        }

        void INameControlInteractorTarget.ProviderCreateNew()
        {
            // A null result means the user cancelled or nothing was created, and the selection is
            // left untouched.
            var newResource = Provider?.CreateNew(InstanceData);
            if (newResource != null)
            {
                RefreshResourcesAndSetResourceAsync(newResource).IgnoreAwait();
            }
        }

        void INameControlInteractorTarget.ProviderBrowse()
        {
            var newResource = Provider?.Browse(InstanceData);
            if (newResource != null)
            {
                RefreshResourcesAndSetResourceAsync(newResource).IgnoreAwait();
            }
        }

        private async Task RefreshResourcesAndSetResourceAsync(string newSelectedResource)
        {
            // The list is refreshed first, so the newly created or browsed resource can be found
            // when the value is converted to text.
            await RefreshNameResourcesAsync();
            // SafeSetCurrentValue is used so that setting the value after a create or browse
            // action does not replace a binding on SelectedResource.
            this.SafeSetCurrentValue(SelectedResourceProperty, newSelectedResource);
        }

        private IEnumerable<IONameControlResource> NameControlResourcesFromProvider
        {
            get
            {
                // Resources are available only when both Provider and InstanceData are set. In
                // every other case the getter yields an empty sequence.
                if (Provider != null && InstanceData != null)
                {
                    // The first read starts a background fetch but does not wait for it. Unless
                    // the provider completes synchronously, that first read still returns an empty
                    // sequence.
                    if (_cachedResources == null)
                    {
                        RefreshNameResourcesAsync().IgnoreAwait();
                    }

                    if (_cachedResources != null)
                    {
                        return _cachedResources;
                    }
                }

                return Enumerable.Empty<IONameControlResource>();
            }
        }

        /// <summary>
        /// Refreshes the name resources asynchronously.
        /// </summary>
        /// <returns>Task that refreshes the name resources asynchronously.</returns>
        public async Task RefreshNameResourcesAsync()
        {
            if (Provider != null && InstanceData != null)
            {
                // A fetch happens only on first use or when the provider reports a change.
                // Otherwise the cached list is kept and nothing is awaited.
                if (_cachedResources == null || Provider.HaveResourcesChanged(InstanceData))
                {
                    // Only one fetch may be in flight. A second caller that arrives meanwhile
                    // returns at once without waiting, and continues with whatever
                    // _cachedResources holds at that moment.
                    if (!_asyncCallOutstanding)
                    {
                        _asyncCallOutstanding = true;
                        try
                        {
                            var resources = await Provider.GetResourcesAsync(InstanceData);
                            RefreshTextResources(resources);
                        }
                        finally
                        {
                            // A failed fetch clears the flag too, so a later refresh can try again.
                            _asyncCallOutstanding = false;
                        }
                    }
                }
            }
        }

        private void RefreshTextResources(IEnumerable<IONameControlResource> resources)
        {
            // The current text is captured first and written back at the end, so a selection still
            // shown to the user survives UpdateResources replacing the list contents.
            string textToRetain = SelectedText;

            // Raising this flag makes OnSelectedTextChanged return early. Without it, the
            // SelectedText writes during the resource swap would be validated against a
            // half-updated list and could be rejected or cleared.
            _refreshingResources = true;
            // The result is copied into a list once. Later reads of NameResources and the
            // conversion helpers then never re-run a provider-side enumeration.
            _cachedResources = resources.ToList();
            // The outstanding-call flag is cleared here, after the await has returned, so only one
            // GetResourcesAsync runs at a time.
            _asyncCallOutstanding = false;
            NameResources = _cachedResources;
            _interactor.UpdateResources();
            // This runs while _refreshingResources is still true, so restoring the text does not
            // trigger conversion or rejection.
            SelectedText = textToRetain;
            _refreshingResources = false;
        }

        private void OnSelectedTextChanged(string oldValue, string newValue)
        {
            if (_refreshingResources)
                return;

            string selectedResource;
            // On a failed conversion, selectedResource still equals the raw text, because the out
            // value is assigned before any check. With AllowUndefinedValues, that raw text becomes
            // the resource value.
            if (TryConvertTextsToValues(newValue, out selectedResource) || AllowUndefinedValues)
            {
                if (selectedResource != SelectedResource)
                {
                    // The scoped change source makes the SelectedResourceChanged event report
                    // CloselyRelatedProperty for this write. The previous source is restored when
                    // the scope ends.
                    using (_selectedResourceChangeSource.SetValue(PropertyChangeSource.CloselyRelatedProperty))
                        this.SafeSetCurrentValue(SelectedResourceProperty, selectedResource);
                }
            }
            else if (String.IsNullOrEmpty(newValue))
            {
                // A null text is normalized to the empty string so SelectedText never stays null.
                if (newValue == null)
                {
                    this.SafeSetCurrentValue(SelectedTextProperty, String.Empty);
                }

                using (_selectedResourceChangeSource.SetValue(PropertyChangeSource.CloselyRelatedProperty))
                    this.SafeSetCurrentValue(SelectedResourceProperty, String.Empty);
            }
            else if (!AllowUndefinedValues && newValue != SelectedResource)
            {
                if (!String.IsNullOrEmpty(oldValue))
                {
                    // The text reverts to the previous text only if that text still names a known
                    // resource. Otherwise it reverts to empty, so an entry that has since been
                    // removed is not restored.
                    var oldText =
                        NameControlResourcesFromProvider.FirstOrDefault(r => r.Text == oldValue) != null
                            ? oldValue
                            : String.Empty;
                    this.SafeSetCurrentValue(SelectedTextProperty, oldText);
                    Interactor.HandleSelectedTextRejected(oldText);
                }
                else
                {
                    this.SafeSetCurrentValue(SelectedTextProperty, String.Empty);
                    Interactor.HandleSelectedTextRejected(String.Empty);
                }
            }
            // Icons are re-queried after every accepted, cleared or rejected text change.
            QueryProviderForUI();
        }

        private void OnIsDropDownOpenChanged()
        {
            // Resources are fetched only on opening, not on closing.
            if (IsDropDownOpen)
                RefreshNameResourcesAsync().IgnoreAwait();
        }

        private void OnInstanceDataChanged()
        {
            QueryProviderForUI();

            // A new InstanceData can change the available resources, so the category is recomputed
            // only after the refresh completes.
            RefreshResourcesAndUpdateCategoryAsync().IgnoreAwait();
        }

        /// <summary>
        /// Asynchronously refreshes the resources and updates the category.
        /// </summary>
        /// <returns>Task that asynchronously refreshes the resources and updates the category.</returns>
        protected async Task RefreshResourcesAndUpdateCategoryAsync()
        {
            await RefreshNameResourcesAsync();
            Category = GetCategoryForSelectedResource(SelectedResource);
        }

        private void QueryProviderForUI()
        {
            QueryProviderForIcons();
        }

        private void OnSelectedResourceChanged(string oldSelectedResource, string newSelectedResource)
        {
            OnSelectedResourceChangedAsync(oldSelectedResource, newSelectedResource).IgnoreAwait();
        }

        private async Task OnSelectedResourceChangedAsync(string oldSelectedResource, string newSelectedResource)
        {
            // The resource list is refreshed before converting back to text, so the displayed text
            // comes from the current list when the fetch completes in time.
            await RefreshNameResourcesAsync();

            string selectedText;
            // The current SelectedResource is read here rather than newSelectedResource, because
            // it may have changed again during the await.
            TryConvertValuesToTexts(SelectedResource, out selectedText);
            // SelectedText is written only when it differs. This avoids re-entering
            // OnSelectedTextChanged with an identical value.
            if (selectedText != SelectedText)
            {
                SelectedText = selectedText;
                _interactor.HandleResourceValueUpdated(selectedText);
            }

            // The category comes from the first item of the selection, so in multi-select mode
            // only the first resource's category is shown.
            Category = GetCategoryForSelectedResource(newSelectedResource);

            ValueChangedEventArgs<string> e = new ValueChangedEventArgs<string>(
                oldSelectedResource,
                newSelectedResource,
                _selectedResourceChangeSource.Value);
            // The event is raised before the provider is told about the new value, so subscribers
            // see the change first.
            OnSelectedResourceChanged(e);
            Provider?.ValueUpdated(InstanceData, newSelectedResource);
        }

        private bool TryConvertTextsToValues(string selectedText, out string selectedResource)
        {
            // The out value starts as the raw text. Callers that accept undefined values rely on
            // this when conversion fails.
            selectedResource = selectedText;
            if (selectedText == null)
                return false;

            var items = NameControlMultipleResourceHelper.ConvertSelectionStringToItems(
                selectedText, NameControlResourcesFromProvider.ToList(), AllowUndefinedValues, MultipleSelectionMode);

            // Conversion succeeds only if there is at least one item and every part of the text
            // resolved to a resource. Empty text therefore fails.
            if (items.All(r => r != null) && items.Any())
            {
                if (MultipleSelectionMode != MultipleSelectionModes.None)
                {
                    // Get a list of the chosen items (split the selected text into multiple parts and retrieve the matching resources
                    char[] separators = NameControlMultipleResourceHelper.GetMultipleSelectionSeparators(MultipleSelectionMode);
                    // The split tokens are used only to pick which resources occur in the text.
                    // The actual rewriting is done by the regex below.
                    var resourceTexts = selectedText.Split(separators);
                    var validResources =
                        NameControlResourcesFromProvider.Where(
                            r => resourceTexts.Contains(r.Text));
                    var separatorPattern = new string(separators);
                    foreach (var res in validResources)
                    {
                        // Replace any occurrences of the valid resource text (such as those containing spaces) with the underlying resource value.
                        // Valid resource text is preceded or followed either by one of the separators (<SeparatorList>), or by the beginning/end of the line.
                        var regex = new Regex("(?<start>^|[" + separatorPattern + "])(?<replace>" + Regex.Escape(res.Text) + ")(?<end>[" + separatorPattern + "]|$)");
                        // The start and end groups are written back unchanged, so the separators
                        // are kept in the result.
                        selectedResource = regex.Replace(selectedResource, "${start}" + res.Value + "${end}");
                    }
                }
                else
                {
                    // In single-selection mode, only the first matched item's value is used.
                    selectedResource = items.First().Value;
                }
                return true;
            }

            return false;
        }

        private bool TryConvertValuesToTexts(string selectedResource, out string selectedText)
        {
            // This mirrors TryConvertTextsToValues: the out value starts as the raw resource
            // string.
            selectedText = selectedResource;
            if (selectedResource == null)
                return false;

            var items = NameControlMultipleResourceHelper.ConvertSelectionStringToItems<IONameControlResource>(
                selectedResource, NameControlResourcesFromProvider.ToList(), AllowUndefinedValues, GetOrCreateResource, 
                NameControlMultipleResourceHelper.CompareResourceToString, MultipleSelectionMode);

            if (items.All(r => r != null) && items.Any())
            {
                if (MultipleSelectionMode != MultipleSelectionModes.None)
                {
                    char[] separators = NameControlMultipleResourceHelper.GetMultipleSelectionSeparators(MultipleSelectionMode);
                    var resourceValues = selectedResource.Split(separators);
                    var validResources =
                        NameControlResourcesFromProvider.Where(
                            r => resourceValues.Contains(r.Value));
                    var separatorPattern = new string(separators);
                    foreach (var res in validResources)
                    {
                        // Replace any occurrences of the valid resource value (such as those containing spaces) with the underlying resource text.
                        // Valid resource value is preceded or followed either by one of the separators (<SeparatorList>), or by the beginning/end of the line.
                        var regex = new Regex("(?<start>^|[" + separatorPattern + "])(?<replace>" + Regex.Escape(res.Value) + ")(?<end>[" + separatorPattern + "]|$)");
                        selectedText = regex.Replace(selectedText, "${start}" + res.Text + "${end}");
                    }
                }
                else
                {
                    selectedText = items.First().Text;
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Gets or creates an <see cref="IONameControlResource"/> for a given resource name.
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <param name="resources">List of available name resources</param>
        /// <param name="allowUndefinedNames">If true, undefined resources can be returned. If false, the function will return null for undefined resources.</param>
        /// <returns>A name control resource corresponding to the given resource name
        /// or null if not allowUndefinedNames and the resource not available.</returns>
        private static IONameControlResource GetOrCreateResource(string resourceName, IList<IONameControlResource> resources, bool allowUndefinedNames)
        {
            // The lookup is by Value, not Text. When undefined names are allowed, a missing value
            // gets a resource built from the name alone.
            var resource = resources.FirstOrDefault(r => r.Value == resourceName);
            if (resource == null && allowUndefinedNames)
                resource = new IONameControlResource(resourceName);
            return resource;
        }

        /// <summary>
        /// Retrieves the category for the given selected resource
        /// </summary>
        /// <param name="selectedResource">The given selected resource</param>
        /// <returns>The category for the given selected resource</returns>
        protected string GetCategoryForSelectedResource(string selectedResource)
        {
            // Null, empty or unmatched selections all yield an empty category, never null.
            string category = String.Empty;
            if (selectedResource != null)
            {
                var item = NameControlMultipleResourceHelper.ConvertSelectionStringToItems<IONameControlResource>(
                    selectedResource, NameControlResourcesFromProvider.ToList(), AllowUndefinedValues, 
                    GetOrCreateResource, NameControlMultipleResourceHelper.CompareResourceToString, MultipleSelectionMode).FirstOrDefault();
                if (item != null)
                {
                    category = item.Category;
                }
            }
            return category;
        }

        event EventHandler<ValueChangingEventArgs<string>> IValueControl<string>.ValueChanging
        {
            add { SelectedResourceChanging += value; }
            remove { SelectedResourceChanging -= value; }
        }

        event EventHandler<ValueChangedEventArgs<string>> IValueControl<string>.ValueChanged
        {
            add { SelectedResourceChanged += value; }
            remove { SelectedResourceChanged -= value; }
        }

        string IValueControl<string>.Value
        {
            get { return SelectedResource; }
            set { SelectedResource = value; }
        }

        bool ISelectorItemListenerTarget.ListenToSelectorPreviewMouseDown
        {
            // Always true, so the selector listener reports mouse-downs on this control.
            get { return true; }
        }

        void ISelectorItemListenerTarget.CallValueChangingWithSameValue()
        {
            // Old and new values are equal. This signals that the user re-picked the current
            // value, so listeners still get a ValueChanging notification.
            ValueChangingEventArgs<string> eventArgs = new ValueChangingEventArgs<string>(SelectedResource, SelectedResource);
            OnSelectedResourceChanging(eventArgs);
            Interactor.HandleValueChangingWasRaised();
        }

        /// <summary>
        /// The name control interactor.
        /// </summary>
        /// <value>The name control interactor.</value>
        internal IONameControlInteractor Interactor
        {
            get { return _interactor; }
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new IONameControlAutomationPeer(this);
        }

        ToggleButton INameControlInteractorTarget.ToggleButton
        {
            get { return ToggleButton; }
        }

        Popup INameControlInteractorTarget.ResourcesPopup
        {
            get { return ResourcesPopup; }
        }

        ListBox INameControlInteractorTarget.ResourcesListBox
        {
            get { return ResourcesListBox; }
        }

        internal void QueryProviderForIcons()
        {
            if (Provider != null && InstanceData != null)
            {
                NineGridData icon = Provider.GetIcon(InstanceData, SelectedResource, NameControlIconSize);
                // A null or zero-size icon is ignored and the previous icon is kept.
                if (IsValidIcon(icon))
                    ButtonIcon = icon;
                
                NineGridData glyphIcon = Provider.GetGlyphIcon(InstanceData);
                if (IsValidIcon(glyphIcon))
                    GlyphIcon = glyphIcon;
            }
        }

        private bool IsValidIcon(NineGridData icon)
        {
            // Both dimensions must be positive. An icon with width or height 0 counts as missing.
            return icon != null && icon.ImageSize.Width > 0 && icon.ImageSize.Height > 0;
        }

        private void OnListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
           e.Handled =  _interactor.HandleListBoxPreviewKeyDown(e.Key);
        }

        private void OnValueInputKeyUp(object sender, KeyEventArgs e)
        {
            _interactor.HandleValueInputKeyUpAsync(e.Key).IgnoreAwait();
        }

        private void OnValueInputPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = _interactor.HandleValueInputPreviewKeyDown(e.Key, e.SystemKey);
        }

        private void OnToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            _interactor.HandleToggleButtonChecked();
        }

        private void OnToggleButtonUnChecked(object sender, RoutedEventArgs e)
        {
            _interactor.HandleToggleButtonUnChecked();
        }

        private void OnRefreshButtonChecked(object sender, RoutedEventArgs e)
        {
            _interactor.HandleRefreshButtonChecked();
        }

        private void OnCreateNewButtonChecked(object sender, RoutedEventArgs e)
        {
            _interactor.HandleCreateNewButtonChecked();
        }

        private void OnBrowseButtonChecked(object sender, RoutedEventArgs e)
        {
            _interactor.HandleBrowseButtonChecked();
        }

        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _interactor.HandleListBoxSelectionChanged();
        }

        private void OnValueInputSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _interactor.HandleTextBoxSizeChanged();
        }

        /// <inheritdoc cref="Control.OnPreviewMouseWheel(MouseWheelEventArgs)" />
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
        }

        /// <inheritdoc cref="Control.OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs)" />
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            _interactor.HandleIsKeyboardFocusWithinChanged(IsKeyboardFocusWithin);
        }

        /// <inheritdoc cref="Control.OnMouseDown(MouseButtonEventArgs)" />
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (_interactor.HandleMouseDown(e.OriginalSource))
            {
                e.Handled = true;
            }
        }

        private List<RenderData> GetRenderDataForLayout()
        {
            List<RenderData> toReturn = new List<RenderData>();

            // Render data is drawn in list order. The background goes first, and the state icons
            // are added last so they draw on top.
            AddRenderData(toReturn, CommonRenderProperties.GetBackgroundImage(this));

            // With ShowType set, the button icon with its placeholder is shown. Otherwise the
            // glyph icon is shown, falling back to the default glyph image.
            if (ShowType)
            {
                IEnumerable<RenderData> buttonRenderData = Converters.IONameIconFromPlaceholderConverter.Convert(ButtonIcon, IONameRenderProperties.GetButtonIcon(this), null);
                toReturn.AddRange(buttonRenderData);
            }
            else
            {
                IEnumerable<RenderData> glyphRenderData = Converters.IONameIconFromPlaceholderConverter.Convert(
                    GlyphIcon,
                    IONameRenderProperties.GetGlyphIconPlaceholderImage(this),
                    IONameRenderProperties.GetDefaultGlyphImage(this));
                toReturn.AddRange(glyphRenderData);
            }
            
            AddRenderData(toReturn, IONameRenderProperties.GetTextBoxBackgroundImage(this));

            if (ShowType)
            {
                var placeholderCollection = IONameRenderProperties.GetLabelPlaceholderImage(this);
                AddRenderData(toReturn, placeholderCollection);              
            }

            // The action buttons are drawn only when the control is editable and not shown as an
            // indicator.
            if (!IsReadOnly && !ViewAppearance.GetRenderIndicator(this))
            {
                AddRenderData(toReturn, IONameRenderProperties.GetDropDownButtonBackgroundImage(this));

                if (ShowUserRefresh)
                {
                    var buttonCollection = IONameRenderProperties.GetRefreshButtonBackgroundImage(this);
                    var imageCollection = IONameRenderProperties.GetRefreshButtonImage(this);

                    // A button is drawn only if both its background and its image exist, so a
                    // half-drawn button never appears.
                    if (buttonCollection != null && imageCollection != null)
                    {
                        AddRenderData(toReturn, buttonCollection);
                        AddRenderData(toReturn, imageCollection);
                    }
                }

                if (ShowUserCreateResource)
                {
                    var buttonCollection = IONameRenderProperties.GetAddNewButtonBackgroundImage(this);
                    var imageCollection = IONameRenderProperties.GetAddNewButtonImage(this);

                    if (buttonCollection != null && imageCollection != null)
                    {
                        AddRenderData(toReturn, buttonCollection);
                        AddRenderData(toReturn, imageCollection);
                    }
                }

                if (ShowUserBrowse)
                {
                    var buttonCollection = IONameRenderProperties.GetBrowseButtonBackgroundImage(this);
                    var imageCollection = IONameRenderProperties.GetBrowseButtonImage(this);

                    if (buttonCollection != null && imageCollection != null)
                    {
                        AddRenderData(toReturn, buttonCollection);
                        AddRenderData(toReturn, imageCollection);
                    }
                }
            }

            // State is compared as an exact, case-sensitive string. Any other value draws no state
            // icon.
            if (State == "Error")
            {
                AddRenderData(toReturn, IONameRenderProperties.GetErrorIconImage(this));
            }
            else if (State == "Warning")
            {
                AddRenderData(toReturn, IONameRenderProperties.GetWarningIconImage(this));
            }

            return toReturn;
        }

        private void AddRenderData(List<RenderData> renderData, RenderDataCollection collection)
        {
            // A null collection or a null data source adds nothing.
            var source = collection?.DataSource;
            if (source == null)
                return;

            renderData.AddRange(source);
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {
            Size toReturn = base.MeasureOverride(constraint);
            if (_renderedGuidelinePanel != null)
            {
                // Render data is rebuilt on every measure, so property changes that affect
                // rendering take effect on the next layout.
                _renderedGuidelinePanel.RenderData = GetRenderDataForLayout();

                // The guideline measure runs only when both text elements exist. Otherwise the
                // base measure result is kept.
                if (_renderedTextElement != null && _categoryTextElement != null)
                {
                    var guidelineLayout = GuidelineLayout.BeginLayout(_renderedGuidelinePanel.RenderData,
                        new[] { _renderedTextElement, _categoryTextElement },
                        GuidelineCollection.GetHorizontalGuidelines(this),
                        GuidelineCollection.GetVerticalGuidelines(this), (SMSize)constraint);

                    toReturn = guidelineLayout.MeasureAll();
                }
            }

            return toReturn;
        }

        /// <inheritdoc />
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing happens here only in fast-template mode. Otherwise the visual tree of the
            // regular template renders itself.
            if (!CommonRenderProperties.ShouldRenderFastTemplate(this))
                return;

            List<RenderData> allRenderData = GetRenderDataForLayout();
            List<UIElement> allUIElements = new List<UIElement>();
            if (_renderedTextElement != null)
            {
                allUIElements.Add(_renderedTextElement);
            }

            if (_categoryTextElement != null)
            {
                allUIElements.Add(_categoryTextElement);
            }

            if (allRenderData.Any() || allUIElements.Any())
            {
                var guidelineLayout = GuidelineLayout.BeginLayout(allRenderData, allUIElements,
                    GuidelineCollection.GetHorizontalGuidelines(this),
                    GuidelineCollection.GetVerticalGuidelines(this), (SMSize)RenderSize);
                guidelineLayout.RenderAll(this, drawingContext);
            }
            base.OnRender(drawingContext);

        }     

        /// <inheritdoc />
        public bool CanSwitchToFastTemplateNow
        {
            get
            {
                // A switch to the fast template is refused while resources are being swapped or
                // the popup is open, so neither is torn down mid-use.
                return !_refreshingResources &&
                       (ResourcesPopup == null || !ResourcesPopup.IsOpen);
            }
            // This property is read-only in practice, and assigning to it always throws.
            set { throw ExceptionBuilderBase.NotSupported(); }
        }

        event RoutedEventHandler INameControlInteractorTarget.LostFocus
        {
            add { base.LostFocus += value; }
            remove { base.LostFocus -= value; }
        }
    }
}
