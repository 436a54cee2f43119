/*
 * Reflection utilities that remove every subscriber from an object's events and that produce a
 * non-null default for a type where possible.
 */
using System;
using System.Reflection;

namespace Imps.Utils
{
    public static class ReflectionHelper
	{
		public static void ClearAllEvents(object objectHasEvents)
		{
			if (objectHasEvents == null)
			{
				return;
			}
            EventInfo[] events = objectHasEvents.GetType().GetEvents(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			if (events == null || events.Length < 1)
			{
				return;
			}
            for (int i = 0; i < events.Length; i++)
            {
                try
                {
                    EventInfo evt = events[i];
                    // get fieldInfo to manipulate the private delegate in the base class Component
                    FieldInfo objectPrivateEventHandlerField = evt.DeclaringType.GetField(evt.Name, BindingFlags.Instance | BindingFlags.NonPublic);
                    if (objectPrivateEventHandlerField != null)
                        objectPrivateEventHandlerField.SetValue(objectHasEvents, null);
                }
                catch
                {
                }
            }
 		}

		public static T GetDefaultValue<T>()
		{
			T retVal = default(T);
			// Value types keep their default; for a null default a public static Empty field of
			// the same type, such as string.Empty, is used, else a public parameterless
			// constructor, else null.
			if (object.Equals(retVal, null))
			{
				Type t = typeof(T);
				FieldInfo fi = t.GetField("Empty", BindingFlags.Static | BindingFlags.GetField | BindingFlags.Public);
				if (fi != null && fi.FieldType == t)
				{
					retVal = (T)fi.GetValue(null);
				}
				else
				{
					ConstructorInfo ci = t.GetConstructor(Type.EmptyTypes);
					if (ci != null)
					{
						retVal = (T)ci.Invoke(null);
					}
				}
			}
			return retVal;
		}
	}
}
