// Stand-in for the Blend SDK interactivity libraries (System.Windows.Interactivity and
// Microsoft.Expression.Interactions), which no registry here serves: attached behaviours
// and a drag-to-move TranslateZoomRotateBehavior, as far as the pages use them.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Input")]

namespace System.Windows.Interactivity
{
    /// <summary>Holds the behaviours attached to elements.</summary>
    public static class Interaction
    {
        // Registered under another name so that XAML adds to the collection from
        // GetBehaviors instead of trying to set the property.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>Gets the behaviours of an element, creating the collection on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    /// <summary>Behaviours of one element; attaches added ones, detaches removed ones.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            item.Attach(owner);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }

    /// <summary>Base of all behaviours.</summary>
    public abstract class Behavior : DependencyObject
    {
        /// <summary>The element the behaviour is attached to, or null.</summary>
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>The type of element the behaviour can be attached to.</summary>
        protected virtual Type AssociatedType
        {
            get { return typeof(DependencyObject); }
        }

        /// <summary>Attaches the behaviour to an element.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
            {
                return;
            }
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }
            if (dependencyObject != null && !AssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException("The behavior cannot be attached to a " + dependencyObject.GetType().Name + ".");
            }
            AssociatedObject = dependencyObject;
            if (dependencyObject != null)
            {
                OnAttached();
            }
        }

        /// <summary>Detaches the behaviour from its element.</summary>
        public void Detach()
        {
            if (AssociatedObject != null)
            {
                OnDetaching();
                AssociatedObject = null;
            }
        }

        /// <summary>Called after the behaviour is attached.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the behaviour is detached.</summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>A behaviour for elements of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>The element the behaviour is attached to, or null.</summary>
        public new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }

        protected override Type AssociatedType
        {
            get { return typeof(T); }
        }
    }
}

namespace Microsoft.Expression.Interactivity.Input
{
    using System;
    using System.Windows.Interactivity;

    /// <summary>Moves the element when it is dragged with the left mouse button.</summary>
    public class TranslateZoomRotateBehavior : Behavior<UIElement>
    {
        private readonly TranslateTransform translate = new TranslateTransform();
        private IInputElement reference;
        private Point lastPosition;
        private bool dragging;

        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
            if (dragging)
            {
                dragging = false;
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Not marked handled: the page handles double clicks on the same element.
            reference = VisualTreeHelper.GetParent(AssociatedObject) as IInputElement;
            lastPosition = e.GetPosition(reference);
            dragging = AssociatedObject.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!dragging)
            {
                return;
            }
            Point position = e.GetPosition(reference);
            Vector delta = position - lastPosition;
            lastPosition = position;
            if (delta.X != 0 || delta.Y != 0)
            {
                Translate(delta);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragging)
            {
                dragging = false;
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        /// <summary>Moves the element by a distance measured in its parent's space.</summary>
        private void Translate(Vector delta)
        {
            TransformGroup group = EnsureTranslateInGroup();

            // Transforms the page appended after ours (rotation, scale) would turn and
            // stretch our offset, so undo their linear part first.
            Matrix after = Matrix.Identity;
            for (int i = group.Children.IndexOf(translate) + 1; i < group.Children.Count; i++)
            {
                after.Append(group.Children[i].Value);
            }
            if (after.HasInverse)
            {
                after.Invert();
                delta = after.Transform(delta);
            }
            translate.X += delta.X;
            translate.Y += delta.Y;
        }

        private TransformGroup EnsureTranslateInGroup()
        {
            Transform current = AssociatedObject.RenderTransform;
            var group = current as TransformGroup;
            if (group != null && group.Children.Contains(translate))
            {
                return group;
            }

            // Our offset is not shown any more (the transform was replaced): start again from zero.
            translate.X = 0;
            translate.Y = 0;
            if (group != null)
            {
                if (group.IsFrozen)
                {
                    group = group.Clone();
                }
                group.Children.Add(translate);
            }
            else
            {
                group = new TransformGroup();
                if (current != null && !current.Value.IsIdentity)
                {
                    group.Children.Add(current);
                }
                group.Children.Add(translate);
            }
            AssociatedObject.RenderTransform = group;
            return group;
        }
    }
}
