// The start: does Media Center's part. It launches the add-in through AVControl_Start and prints the page
// shown; then each line typed names a member of the AVControl object that the page was handed, with its
// arguments separated by spaces, as a user presses the page's buttons: a method is invoked and its result
// printed; a property or field is printed, or set to the rest of the line when a value follows.
// A dotted name reaches a member of a member (AudioDevices.ChosenIndex). It ends with the input, or when the add-in closes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.MediaCenter.Hosting;

namespace AVControl.Example
{
    public static class Program
    {
        public static void Main()
        {
            AVControl_Start addIn = new AVControl_Start();
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            addIn.Launch(new AddInHost());

            string pageShown = null;
            for (string line = ""; line != null; line = Console.ReadLine())
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    try
                    {
                        object result = Press(HistoryOrientedPageSession.PropertiesShown["AVControl"], words);
                        if (result != null)
                            Console.WriteLine(Show(result));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception: " + e.GetBaseException().Message);
                    }
                }
                if (HistoryOrientedPageSession.PageShown != pageShown)
                {
                    pageShown = HistoryOrientedPageSession.PageShown;
                    Console.WriteLine("Page: " + (pageShown ?? "none, the add-in has closed"));
                    if (pageShown == null)
                        return;
                }
            }
        }

        // Invokes the method that words[0] names with the arguments that follow, or reads its property or field,
        // set first to the rest of the line when a value follows; returns what is to be printed.
        private static object Press(object target, string[] words)
        {
            string[] path = words[0].Split('.');
            for (int i = 0; i < path.Length - 1; i++)
                target = Value(target, path[i], null);
            string name = path[path.Length - 1];
            string[] args = words.Skip(1).ToArray();

            MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method != null)
                return method.Invoke(target, method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray());
            return Value(target, name, args.Length > 0 ? string.Join(" ", args) : null);
        }

        private static object Value(object target, string name, string value)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            FieldInfo field = target.GetType().GetField(name);
            if (property == null && field == null)
                throw new MissingMemberException(target.GetType().Name, name);
            if (value != null && property != null)
                property.SetValue(target, Convert.ChangeType(value, property.PropertyType));
            else if (value != null)
                field.SetValue(target, Convert.ChangeType(value, field.FieldType));
            return property != null ? property.GetValue(target) : field.GetValue(target);
        }

        private static string Show(object value)
        {
            IEnumerable items = value as IEnumerable;
            if (items == null || value is string)
                return value.ToString();
            return string.Join(", ", items.Cast<object>());
        }
    }
}
