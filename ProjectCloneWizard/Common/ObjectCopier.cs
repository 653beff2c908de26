/*
 * Queues the creation of one object through the modifier and fills its builder with the supported
 * attribute values and its secrecy; nothing is committed until the caller's Apply.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Common
{
    /// <summary>
    /// Creates the copy of an object: its attribute values and its secrecy.
    /// </summary>
    internal static class ObjectCopier
    {
        public static IObjectBuilder CreateCopy(IObjectModifier modifier, Guid id, Guid parentId, IType type,
            bool isSecret, IEnumerable<KeyValuePair<string, object>> attributes)
        {
            var builder = modifier.CreateById(id, parentId, type);
            foreach (var attribute in attributes)
                SetAttribute(builder, attribute.Key, attribute.Value);
            if (isSecret)
                builder.MakeSecret();
            return builder;
        }

        private static void SetAttribute(IObjectBuilder builder, string name, object value)
        {
            // Only strings, numbers and dates are written; a null value or any other type is
            // skipped without error, leaving that attribute unset on the copy.
            switch (value)
            {
                case string text:
                    builder.SetAttribute(name, text);
                    break;
                // An int is widened to long, so 42 is written as 42L through the long overload.
                case int number:
                    builder.SetAttribute(name, (long)number);
                    break;
                case long number:
                    builder.SetAttribute(name, number);
                    break;
                case double number:
                    builder.SetAttribute(name, number);
                    break;
                case decimal number:
                    builder.SetAttribute(name, number);
                    break;
                case DateTime date:
                    builder.SetAttribute(name, date);
                    break;
            }
        }
    }
}
