/*
 * Builds the editor's tree of child view models by reflecting over live objects. An object view
 * model gets one child for each public instance property that passes its filters: null values, the
 * cloud flag and the settings ignore list. An array view model gets one child for each element.
 * Both paths go through a private factory that chooses the view-model kind from the child's type
 * and appends the child to the parent's Children list. The same change handler is passed to every
 * child created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClickScenarioEditor.Abstractions;
using ClickScenarioEditor.Annotations;
using ClickScenarioEditor.Attributes;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;
using ModuleComponents.Logging;
using ClickScenarioEditor.Properties;

namespace ClickScenarioEditor.Helpers
{
    public static class AssemblyViewModelChildPopulator
    {
        
        /// <summary>
        /// Walks the public instance properties of viewModel.Type, reading each value from
        /// viewModel.Object, and adds the accepted ones to viewModel.Children. Children is created
        /// when null, so callers can rely on a non-null list even when the type has no properties.
        /// </summary>
        public static void PopulateChildren(this AssemblyObjectViewModel viewModel, System.ComponentModel.PropertyChangedEventHandler changedEventHandler)
        {

            if (viewModel.Children == null)
            {
                viewModel.Children = new List<AbstractAssemblyViewModel>();
            }

            var propertyInfos = viewModel.Type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            if (!propertyInfos.Any())
            {
                return;
            }

            foreach (var propertyInfo in propertyInfos)
            {
                Type childType = propertyInfo.PropertyType;
                var nullable = false;
                // A Nullable<T> property is mapped by T but marked nullable; for example, an int?
                // property becomes an Int32 numeric item that may be cleared.
                if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    childType = Nullable.GetUnderlyingType(propertyInfo.PropertyType);
                    nullable = true;
                }

                var propertyInfoName = propertyInfo.Name;
                var flags = new GuiFlags(propertyInfo);
                
                // On a scenario item, the "action" property (matched case-insensitively) is not
                // read from the object. It becomes a plain item whose value is the name of the
                // reflecting type.
                if (viewModel.IsScenarioItem && propertyInfoName.ToLower().Equals("action") && propertyInfo.ReflectedType != null)
                {
                    
                    viewModel.Children.Add(new AssemblyItemViewModel(propertyInfoName, propertyInfo.ReflectedType.Name, childType, viewModel.Assembly, changedEventHandler, propertyInfo.GetDescription(), nullable: nullable));
                }
                else
                {
                    var childObject = GetObject(propertyInfo, viewModel.Object);
                    // Properties whose value is null are dropped for ordinary objects, but
                    // settings and scenario items keep them so they can still be filled in.
                    if (!viewModel.IsSettingsItem && !viewModel.IsScenarioItem && childObject == null)
                    {
                        continue;
                    }

                    // Object-typed properties named Elastic or Cloud are shown only when they hold
                    // a value and the assembly's Cloud flag is set. They are then mapped by the
                    // value's runtime type, because the declared type carries no properties.
                    if (childType.FullName.Equals(typeof(Object).FullName))
                    {
                        if (propertyInfo.Name.Equals("Elastic") || propertyInfo.Name.Equals("Cloud"))
                        {
                            if (childObject == null || !viewModel.Assembly.Flags.Cloud)
                            {
                                continue;
                            }
                            childType = childObject.GetType();
                        }
                    }

                    // Settings items never expose their "scenario" property (matched
                    // case-insensitively).
                    if (viewModel.IsSettingsItem && propertyInfoName.ToLower().Equals("scenario"))
                    {
                        continue;
                    }

                    // Keys listed in IgnoreScenarioKeys are hidden from settings and scenario
                    // items, compared without regard to case.
                    if ((viewModel.IsSettingsItem || viewModel.IsScenarioItem) 
                        && ClickScenarioEditorSettings.GetSettings().IgnoreScenarioKeys.Contains(propertyInfoName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    PopulateChildren(propertyInfoName, childObject, viewModel.Assembly, childType, changedEventHandler, propertyInfo.GetDescription(), ref viewModel.Children, nullable, flags);
                }
            }
        }

        /// <summary>
        /// Fills Children with one entry per element of viewModel.Object, all sharing the array's
        /// key and description. A null object leaves Children empty but non-null. A declared type
        /// or value that is not IEnumerable throws.
        /// </summary>
        public static void PopulateChildren(this AssemblyArrayViewModel viewModel, System.ComponentModel.PropertyChangedEventHandler changedEventHandler)
        {
            if (viewModel.Children == null)
            {
                viewModel.Children = new List<AbstractAssemblyViewModel>();
            }
            if (!typeof(IEnumerable).IsAssignableFrom(viewModel.Type))
            {
                throw new InvalidOperationException($"{viewModel.Key} of type {viewModel.Type} is not an array");
            }
            if (viewModel.Object == null)
            {
                return;
            }
            var enumerable = viewModel.Object as IEnumerable;
            if (enumerable == null)
            {
                throw new InvalidOperationException($"{viewModel.Key} of type {viewModel.Type} is not an array");
            }

            foreach (var childObject in enumerable)
            {
                // Each element is mapped by its own runtime type, so one list can hold several
                // kinds of item. Reference-type elements may be cleared.
                // A null element is mapped by the collection's declared element type.
                var childType = childObject?.GetType() ?? viewModel.Type.GetElementType() ?? viewModel.Type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                // Unwraps a declared Nullable<T> element type, so a null element of a List<int?>
                // is mapped as Int32 with nullable true.
                childType = Nullable.GetUnderlyingType(childType) ?? childType;
                var nullable = childObject == null || !childType.IsValueType;
                PopulateChildren(viewModel.Key ?? "", childObject, viewModel.Assembly, childType, changedEventHandler, viewModel.Description, ref viewModel.Children, nullable);
            }
        }

        /// <summary>
        /// Appends one new element child, typed by the caller's type argument rather than the
        /// value. Whether it may be cleared comes from the value's runtime type, so a string is
        /// clearable and an int is not.
        /// </summary>
        public static AbstractAssemblyViewModel AddChild(this AssemblyArrayViewModel viewModel, object childObject, Type type, System.ComponentModel.PropertyChangedEventHandler changedEventHandler)
        {
            var nullable = !childObject.GetType().IsValueType;
            return PopulateChildren(viewModel.Key ?? "", childObject, viewModel.Assembly, type, changedEventHandler, viewModel.Description, ref viewModel.Children, nullable);
        }

        /// <summary>
        /// Factory shared by both population paths. It picks the view-model class from the type,
        /// appends the result to children and returns it. A missing guiFlags gets a default
        /// instance, which array elements always receive.
        /// </summary>
        private static AbstractAssemblyViewModel PopulateChildren(string key, object childObject, SdkExerciserAssembly assembly, Type type, System.ComponentModel.PropertyChangedEventHandler changedEventHandler, string description, ref List<AbstractAssemblyViewModel> children, bool nullable, GuiFlags guiFlags = null)
        {
            if (guiFlags == null)
            {
                guiFlags = new GuiFlags();
            }

            AbstractAssemblyViewModel child;
            // Enums are tested first because Type.GetTypeCode reports an enum by its underlying
            // integral code, which would otherwise send it to the numeric branch.
            if (type.IsEnum)
            {
                child = new AssemblyEnumViewModel(key, childObject, type, assembly, changedEventHandler, description);
            }
            else
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.String:
                        // Only a string property whose key is exactly "Name" (case-sensitive) gets
                        // the id view model; every other string is a plain item.
                        if (key == "Name")
                        {
                            child = new AssemblyIdItemViewModel(key, childObject, type, assembly, changedEventHandler, description, guiFlags);
                        }
                        else
                        {
                            child = new AssemblyItemViewModel(key, childObject, type, assembly, changedEventHandler, description, nullable, guiFlags);
                        }
                        break;

                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                    case TypeCode.DateTime:
                        child = new AssemblyItemViewModel(key, childObject, type, assembly, changedEventHandler, description, nullable, guiFlags);
                        break;

                    case TypeCode.Boolean:
                        child = new AssemblyBoolViewModel(key, childObject, type, assembly, changedEventHandler, description);
                        break;
                    case TypeCode.Empty:
                        Log.Info(Resources.INFO_Key_is_Empty, key);
                        child = null;
                        break;
                    case TypeCode.Object:
                        // String is caught earlier by TypeCode.String, so this branch sees lists,
                        // arrays and other enumerables only. JObject is enumerable but is excluded
                        // so it is edited as an object.
                        if (typeof(IEnumerable).IsAssignableFrom(type) && !type.Name.Equals("JObject"))
                        {
                            child = new AssemblyArrayViewModel(key, childObject, type, assembly, changedEventHandler, description);
                        }
                        else if (type.Name.Equals("ValueExpressionContainer"))
                        {
                            child = new AssemblyItemViewModel(key, childObject, type, assembly, changedEventHandler, description, nullable, guiFlags);
                        }
                        else
                        {
                            child = new AssemblyObjectViewModel(key, childObject, type, assembly, changedEventHandler, flags: guiFlags ,description: description);
                        }
                        break;
                    // The type codes not listed above, such as Char, end up here as plain items
                    // after a warning.
                    default:
                        Log.Warn(Resources.Unknown_child_type_treating_as_item, type);
                        child = new AssemblyItemViewModel(key, childObject, type, assembly, changedEventHandler, description, nullable, guiFlags);
                        break;
                }
            }
            children.Add(child);
            return child;
        }

        /// <summary>
        /// Returns the property's value, or null when the parent is null or the property has no
        /// public getter. If the getter throws, the error is logged and shown in a message box, and
        /// null is returned so population carries on.
        /// </summary>
        private static object GetObject(PropertyInfo propertyInfo, object parentObject)
        { 
            var getMethod = propertyInfo.GetGetMethod(false);
            object createdObject = null;
            
            try
            {
                createdObject = parentObject == null ? null : getMethod?.Invoke(parentObject, null);
            }
            catch (Exception exception)
            {
                Log.Exception(exception, $@"An error occured during method invokation of an object.");
                MessageBox.Show($@"An error occured during method invokation of an object. {Environment.NewLine}Exception:{Environment.NewLine} {exception.Message}", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return createdObject;
        }

    }
}
