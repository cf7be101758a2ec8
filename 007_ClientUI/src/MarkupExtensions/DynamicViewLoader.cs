/*
 * Hosts a view chosen by a string key and hands it two values from the surrounding markup. Setting
 * DynamicViewKey asks ViewManager.Default for a new view and puts it in Content. The
 * ParentViewModel and Parameter handlers then copy their current values into that view's
 * DataContext when it implements the matching DevExpress.Mvvm interface. Because the key handler
 * re-runs both value handlers, the three properties can be set in any order, as long as the view's
 * DataContext exists when the key is set.
 */
using Client.UI.Managers;
using DevExpress.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.MarkupExtensions
{
    public class DynamicViewLoader : ContentControl
    {
        /// <summary>
        /// Changes to this property reach the hosted view through OnParentViewModelChanged, where
        /// its view model receives the object as its ParentViewModel.
        /// </summary>
        public static readonly DependencyProperty ParentViewModelProperty =
            DependencyProperty.Register("ParentViewModel", typeof(Object), typeof(DynamicViewLoader), new FrameworkPropertyMetadata(null, OnParentViewModelChanged));

        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(object), typeof(DynamicViewLoader), new FrameworkPropertyMetadata(null, OnParameterChanged));

        public static readonly DependencyProperty DynamicViewKeyProperty =
            DependencyProperty.Register("DynamicViewKey", typeof(string), typeof(DynamicViewLoader), new FrameworkPropertyMetadata(null, OnDynamicViewKeyChanged));

        public DynamicViewLoader()
        {

        }

        private static void OnParentViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DynamicViewLoader control = (DynamicViewLoader)d;
            // Nothing is passed on if Content is not a FrameworkElement or its DataContext is
            // still null. A DataContext assigned later is not revisited until one of the
            // properties changes again.
            FrameworkElement view = control.Content as FrameworkElement;
            // Only the current Content is updated; a new view also receives the value when it is
            // loaded for a DynamicViewKey. A null value is never passed on, which leaves the previous
            // one in place.
            if (view != null && view.DataContext != null && control.ParentViewModel != null)
            {
                ISupportParentViewModel viewModel = view.DataContext as ISupportParentViewModel;
                if (viewModel != null)
                {
                    viewModel.ParentViewModel = control.ParentViewModel;
                }
            }
        }

        private static void OnParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DynamicViewLoader control = (DynamicViewLoader)d;
            FrameworkElement view = control.Content as FrameworkElement;
            if (view != null && view.DataContext != null && control.Parameter != null)
            {
                ISupportParameter viewModel = view.DataContext as ISupportParameter;
                if (viewModel != null)
                {
                    viewModel.Parameter = control.Parameter;
                }
            }
        }

        private static void OnDynamicViewKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DynamicViewLoader control = (DynamicViewLoader)d;
            // Content is replaced on every key change, null included. The new view then
            // receives the current ParentViewModel and Parameter.
            control.Content = ViewManager.Default.GenerateView(control.DynamicViewKey);
            // Both handlers ignore e and read the properties directly, so passing on the key
            // change's arguments is harmless.
            OnParentViewModelChanged(d, e);
            OnParameterChanged(d, e);
        }

        public string DynamicViewKey
        {
            get { return (string)GetValue(DynamicViewKeyProperty); }
            set { SetValue(DynamicViewKeyProperty, value); }
        }

        public object Parameter
        {
            get { return GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        public object ParentViewModel
        {
            get { return GetValue(ParentViewModelProperty); }
            set { SetValue(ParentViewModelProperty, value); }
        }
    }
}
