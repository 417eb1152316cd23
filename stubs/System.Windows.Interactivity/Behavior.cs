// Stand-in for System.Windows.Interactivity (the package is not served here): a behaviour is a
// DependencyObject attached to one owner, told when it is attached.
using System;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to a single DependencyObject.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private DependencyObject _associatedObject;

        internal Behavior()
        {
        }

        protected DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject) return;
            if (_associatedObject != null)
                throw new InvalidOperationException("The behaviour is attached already.");
            _associatedObject = dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }

    /// <summary>
    /// A behaviour attached to an object of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
