using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;

#pragma warning disable CS0618
#pragma warning disable CS3030

namespace NationalInstruments.Controls
{
    /// <summary>
    /// Provides the container behavior for panels within a user control.
    /// </summary>
    /// <noncreatable/>
    /// <sealed/>
    /// <doNotInherit moduleReference="FrontPanel"/>
    [TemplatePart(Name = "PART_PanelFrame", Type = typeof(ScrollViewer))]
    public class SubPanel : Control, IRuntimePanelOwner
    {
		static SubPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SubPanel), new FrameworkPropertyMetadata(typeof(SubPanel)));
        }

        /// <summary>
        /// True while no panel is hosted; set to false once a panel has been taken.
        /// </summary>
        private bool _canReleaseRuntimePanel = true;

        private ScrollViewer _panelFrame;

        private ScrollViewer PanelFrame
        {
            get { return _panelFrame; }
        }

        private IPanelExecutable _panelExecutable;

        private IRuntimePanel _runtimePanel;

        internal const int CannotHostEditPanelErrorCode = 1690;
        internal const int CannotTakeOwnershipErrorCode = 1691;
        internal const int PanelInsertWillFormCycleErrorCode = 1692;

        /// <summary>
        /// Builds the visual tree for the <see cref="SubPanel"/> 
        /// when a new template is applied. 
        /// </summary> 
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var oldTemplateChild = this.PanelFrame;
            _panelFrame = GetTemplateChild("PART_PanelFrame") as ScrollViewer;
            // A new template gets the panel that was already hosted, so a template change keeps
            // showing it.
            this.InitializePanelFrame(oldTemplateChild, this.PanelFrame);
        }
        private void InitializePanelFrame(ScrollViewer oldPanelFrame, ScrollViewer newPanelFrame)
        {
            if (oldPanelFrame != null)
            {
                // The old frame gives the panel up, so the new frame can take it as its content.
                oldPanelFrame.Content = null;
            }

            this.ChangePanelCore(newPanelFrame, _runtimePanel);
        }

        #region IRuntimePanelOwner Members

        /// <summary>
        /// <see cref="IPanelExecutable"/> held by the container.
        /// </summary>
        public IPanelExecutable PanelExecutable
        {
            get
            {
                return _panelExecutable;
            }
        }

        /// <summary>
        /// Determines whether the current panel can be released.
        /// </summary>
        public bool CanReleaseRuntimePanel
        {
            get { return _canReleaseRuntimePanel; }
        }

        /// <summary>
        /// Since a <see cref="SubPanel"/> can never be in the brought in a 
        /// released state, there is no need to activate.
        /// </summary>
        public void ActivateRuntimePanel()
        {
        }

        /// <summary>
        /// Releases the runtime panel on the container.
        /// </summary>
        public void ReleaseRuntimePanel(IRuntimePanelOwner newOwner)
        {
            _canReleaseRuntimePanel = true;

            if (this.PanelFrame != null && this.PanelFrame.Content != null)
            {
                this.PanelFrame.Content = null;
            }

            // Ownership is reported whenever a panel was taken, whether or not the frame showed it.
            if (this.PanelExecutable != null)
            {
                this.PanelExecutable.NotifyPanelOwnershipChanged(this, newOwner);
            }

            // Events are detached before the field is cleared, otherwise the handlers would still
            // be bound to this control.
            UnregisterPanelExecutionStateChanged(_panelExecutable);
            _panelExecutable = null;
            _runtimePanel = null;
        }

        /// <summary>
        /// Changes the panel on the container with the <see cref="IPanelExecutable"/>
        /// that has been passed in.
        /// </summary>
        /// <param name="panelExecutable">The <see cref="IPanelExecutable"/> to add.</param>
        public void ChangePanel(IPanelExecutable panelExecutable)
        {
            Verifier.VerifyArgumentIsNotNull(panelExecutable, nameof(panelExecutable));

            // The current panel is released before the check below, so a rejected idle panel still
            // leaves this control empty.
            if (this.PanelExecutable != null)
            {
                this.ReleaseRuntimePanel(null);
            }

            // Never hook up a panel in edit mode to a subpanel.
            if (panelExecutable != null && panelExecutable.CurrentSimpleExecutionState.IsIdle())
            {
                throw new NIErrorException(CannotHostEditPanelErrorCode);
            }

            if (_panelExecutable != panelExecutable)
            {
                _panelExecutable = panelExecutable;

                _runtimePanel = this.AcquireRuntimePanel(panelExecutable);
                this.ChangePanelCore(PanelFrame, _runtimePanel);
                _canReleaseRuntimePanel = false;
            }
        }

        private IRuntimePanel AcquireRuntimePanel(IPanelExecutable panelExecutable)
        {
            try
            {
                var panel = panelExecutable.FindOrCreatePanel(this);

                // A panel that contains this control, directly or through nested sub-panels, would
                // contain itself, so it is given back and an error is thrown.
                if (IsSubPanelInVisualTreeOfPanel(PlatformVisual.CastToVisual(panel)))
                {
                    ReleaseRuntimePanel(null);
                    throw new NIErrorException(PanelInsertWillFormCycleErrorCode);
                }

                this.RegisterPanelExecutionStateChanged(panelExecutable);
                return panel;
            }
            catch (RuntimePanelOwnerException ex)
            {
                // Ownership failures from the executable surface as the error code for being
                // unable to take ownership.
                throw new NIErrorException(CannotTakeOwnershipErrorCode, ex);
            }
        }

        private void ChangePanelCore(ScrollViewer panelFrame, IRuntimePanel runtimePanel)
        {
            if (panelFrame != null)
            {
                // Scroll bars are hidden while the content is swapped and then set back to Auto.
                this.SetScrollBarVisibility(panelFrame, ScrollBarVisibility.Hidden);
                panelFrame.Content = runtimePanel as UIElement;
                this.SetScrollBarVisibility(panelFrame, ScrollBarVisibility.Auto);
            }
        }

        private void SetScrollBarVisibility(ScrollViewer panelFrame, ScrollBarVisibility visibility)
        {
            panelFrame.HorizontalScrollBarVisibility = visibility;
            panelFrame.VerticalScrollBarVisibility = visibility;
        }
        #endregion

        /// <summary>
        /// Follows the active panel of each nested SubPanel recursively to find this control
        /// anywhere below it.
        /// </summary>
        private bool IsSubPanelInVisualTreeOfPanel(PlatformVisual panel)
        {
            if (panel.IsEmpty)
            {
                return false;
            }

            return LogicalTreeWalker.FindVisualChildren<SubPanel>(panel)
                .Any(subPanel => subPanel == this || IsSubPanelInVisualTreeOfPanel(PlatformVisual.CastToVisual(subPanel.PanelExecutable?.ActivePanel)));
        }

        #region Handle PanelExecutable.CurrentSimpleExecutionState changes

        private void RegisterPanelExecutionStateChanged(IPanelExecutable panelExecutable)
        {
            if (panelExecutable is ITopLevelExecutable topLevelExecutable)
            {
                topLevelExecutable.CurrentSimpleExecutionStateChanged += OnHostedPanelStateChanged;
				topLevelExecutable.ExecutionStopped += OnHostedPanelExecutionStopped;
            }
        }

        private void UnregisterPanelExecutionStateChanged(IPanelExecutable panelExecutable)
        {
            if (panelExecutable is ITopLevelExecutable topLevelExecutable)
            {
                topLevelExecutable.CurrentSimpleExecutionStateChanged -= OnHostedPanelStateChanged;
				topLevelExecutable.ExecutionStopped -= OnHostedPanelExecutionStopped;
            }
        }

        /// <summary>
        /// When the hosted panel returns to idle, we detach the relationship between the panel executable and this SubPanel.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="currentStateChangedEventArgs">Used to determine whether or not to detach.</param>
        private void OnHostedPanelStateChanged(object sender, CurrentStateChangedEventArgs<ISimpleExecutionState> currentStateChangedEventArgs)
        {
            // Only events from the executable currently hosted release the panel; events from an
            // old executable are ignored.
            if (PanelExecutable == sender && currentStateChangedEventArgs.NewExecutionState.IsIdle())
            {
                // The event may come from another thread, so the release runs on this control's
                // dispatcher.
                Dispatcher.InvokeIfNecessary(DispatcherPriority.Normal, 
                    () => ReleaseRuntimePanel(null),
                    nameof(OnHostedPanelStateChanged));
            }
        }

		private void OnHostedPanelExecutionStopped(object sender, ExecutionStoppedEventArgs e)
		{
			if (PanelExecutable == sender)
			{
				Dispatcher.InvokeIfNecessary(DispatcherPriority.Normal, 
                    () => ReleaseRuntimePanel(null),
                    nameof(OnHostedPanelExecutionStopped));
			}
		}
        #endregion
    }
    #pragma warning restore CS0618
    #pragma warning restore CS3030
}
