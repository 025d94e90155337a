/*
 * Hidden element that relays a value from its In property to its Out property. A value reaching In
 * through one binding is pushed out through a binding on Out, and Out is restored whenever
 * something other than a local set changes it.
 */
namespace ALDADEX.Helpers
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Threading;

    public class DPProxy : FrameworkElement
    {
        public static readonly DependencyProperty InProperty;
        public static readonly DependencyProperty OutProperty;

        static DPProxy()
        {
            // When In changes, the new value is copied to Out only if Out has a binding; an
            // unbound Out is left alone.
            FrameworkPropertyMetadata meta = new FrameworkPropertyMetadata(delegate(DependencyObject p, DependencyPropertyChangedEventArgs args)
            {
                if (BindingOperations.GetBinding(p, OutProperty) != null)
                {
                    (p as DPProxy).Out = args.NewValue;
                }
            });
            meta.BindsTwoWayByDefault = false;
            meta.DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            InProperty = DependencyProperty.Register("In", typeof(object), typeof(DPProxy), meta);
            FrameworkPropertyMetadata meta2 = new FrameworkPropertyMetadata(delegate(DependencyObject p, DependencyPropertyChangedEventArgs args)
            {
                // A local value on Out comes from the In callback or the deferred copy. Any other
                // source, such as a binding writing back, triggers a reset to In unless the value
                // is already the same reference.
                if (DependencyPropertyHelper.GetValueSource(p, args.Property).BaseValueSource != BaseValueSource.Local)
                {
                    DPProxy proxy = p as DPProxy;
                    object @in = proxy.In;
                    if (args.NewValue != @in)
                    {
                        // Deferred at DataBind priority instead of being set inside the change
                        // callback itself.
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate
                        {
                            proxy.Out = proxy.In;
                        }));
                    }
                }
            });
            meta2.BindsTwoWayByDefault = true;
            meta2.DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            OutProperty = DependencyProperty.Register("Out", typeof(object), typeof(DPProxy), meta2);
        }

        public DPProxy()
        {
            // Collapsed so the proxy takes up no layout space.
            base.Visibility = Visibility.Collapsed;
        }

        public object In
        {
            get
            {
                return base.GetValue(InProperty);
            }
            set
            {
                base.SetValue(InProperty, value);
            }
        }

        public object Out
        {
            get
            {
                return base.GetValue(OutProperty);
            }
            set
            {
                base.SetValue(OutProperty, value);
            }
        }
    }
}
