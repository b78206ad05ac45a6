/*
 * Runs each query through a checker bound at run time: it posts the query, polls every 50 ms until
 * it completes, and prints the result. Print writes any value as an indented tree: scalars on one
 * line, sequences by index, and other objects by each public property, two spaces deeper per
 * level.
 */
using System;
using System.Collections;
using System.Threading;

/// <summary>
/// The monitoring host's part, shared by every checker: post queries, wait for them and print
/// every field of their results.
/// </summary>
static partial class Program
{
    static void Query(dynamic checker, string host, string item, params string[] queries)
    {
        foreach (var query in queries)
        {
            string id = checker.PostQuery(host, item, query, 30);
            while (!checker.IsQueryCompleted(id)) Thread.Sleep(50);
            Print(query + " on " + item, (object)checker.GetResult(id), "");
        }
    }

    static void Print(string label, object value, string indent)
    {
        // A string is also IEnumerable, so it has to be caught here. Otherwise the sequence branch
        // below would print it one char per line.
        if (value == null || value is string || value.GetType().IsPrimitive || value is DateTime)
        {
            Console.WriteLine($"{indent}{label}: {value}");
            return;
        }
        Console.WriteLine($"{indent}{label}:");
        if (value is IEnumerable items)
        {
            int i = 0;
            foreach (var element in items) Print($"[{i++}]", element, indent + "  ");
            return;
        }
        foreach (var property in value.GetType().GetProperties())
            Print(property.Name, property.GetValue(value), indent + "  ");
    }
}
