using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using NationalInstruments.Controls;

namespace NationalInstruments.Controls.Internal
{
    /// <summary>
    /// Provides the accessibility hooks for the <see cref="IONameControl"/>.
    /// </summary>
    /// <sealed/>
    internal sealed class IONameControlAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
    {
        /// <summary>
        /// Initializes an instance of the <see cref="IONameControlAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">Instance of the object that the <see cref="IONameControlAutomationPeer"/> is associated with.</param>
        public IONameControlAutomationPeer(IONameControl owner)
            : base(owner)
        {
        }

        private IONameControl Control
        {
            // Throws through the assertion if the owner is not an IONameControl.
            get
            { return GuardExtensions.AssertType<IONameControl>(Owner); }
        }

        /// <summary>
        /// Gets the control type for the element that is associated with the automation peer.
        /// </summary>
        /// <returns><see cref="AutomationControlType.Custom"/></returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Gets the control pattern for the element that is associated with the automation peer.
        /// </summary>
        /// <param name="patternInterface">A value in the enumeration.</param>
        /// <returns>If <paramref name="patternInterface"/> is <see cref="PatternInterface.Value" />,
        /// returns a reference to the current instance; otherwise, calls
        /// <see cref="FrameworkElementAutomationPeer.GetPattern(System.Windows.Automation.Peers.PatternInterface)"/></returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
            {
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the value of the control can be changed.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return Control.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets the value of the control.
        /// </summary>
        public string Value
        {
            get
            {
                return Control.SelectedText;
            }
        }

        /// <summary>
        /// Sets the value of a control.
        /// </summary>
        /// <param name="value">The value to set.</param>
        public void SetValue(string value)
        {
            if (IsReadOnly)
            {
                throw new ElementNotEnabledException();
            }

            // Writes the raw text, so it goes through the same handling as text the user enters.
            Control.SelectedText = value;
        }
    }
}
