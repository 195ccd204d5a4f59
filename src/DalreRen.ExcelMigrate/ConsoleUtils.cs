/*
 * Prompts at the console for one item from a numbered list and returns the item chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreRen.ExcelMigrate 
{
    public static class ConsoleUtils 
    {
        
        
        public static T SelectObject<T>(IEnumerable<T> objects, Func<T, string> displayName) where T : class {
            var i = 1;
            foreach (var item in objects) {
                Console.WriteLine($"{i++}. {displayName(item)}");
            }
            // The sequence is walked three times, so it must yield the same items in the same
            // order each time.
            var numberOfPositions = objects.Count();
            
            // With an empty list, or once input ends, no answer is in range and this loop never
            // exits.
            while (true) {
                Console.Write("Pick a number: ");
                string txt = Console.ReadLine()?.Trim();
                if (int.TryParse(txt, out var index)) {
                    if (index > 0 && index <= numberOfPositions) {
                        return objects.ElementAt(index - 1);
                    }
                }
            }
        }
    }
} 
