// Stand-in for the dependency property registrator of DevExpress WPF (DevExpress.Mvvm), which no
// registry serves here: registers the properties of a control one call after another.
using System;
using System.Linq.Expressions;
using System.Windows;

namespace DevExpress.Mvvm.UI.Native
{
    public class DependencyPropertyRegistrator<T> where T : DependencyObject
    {
        public static DependencyPropertyRegistrator<T> New()
        {
            return new DependencyPropertyRegistrator<T>();
        }

        /// <summary>
        /// Registers a dependency property named after the given property, whose changes call the
        /// given method of the owner.
        /// </summary>
        public DependencyPropertyRegistrator<T> Register<TProperty>(Expression<Func<T, TProperty>> property, out DependencyProperty propertyField,
            TProperty defaultValue, Action<T> changedCallback, FrameworkPropertyMetadataOptions options)
        {
            string name = ((MemberExpression)property.Body).Member.Name;
            propertyField = DependencyProperty.Register(name, typeof(TProperty), typeof(T),
                new FrameworkPropertyMetadata(defaultValue, options, (owner, e) => changedCallback((T)owner)));
            return this;
        }
    }
}
