/*
 * Model for a named step with text content, plus a nested loader that reads a JSON array of such
 * steps from a file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PlatinumTools.Models;

public class BaseStep
{
    public string FieldName { get; set; }

    public string Content { get; set; } = string.Empty;

    public BaseStep() { }

    public static class BaseStepLoader
    {
        public static List<BaseStep> LoadFromJson(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"The file '{filePath}' does not exist.");
            }

            string jsonContent = File.ReadAllText(filePath);
            // Default serializer options match property names case-sensitively, so the JSON keys
            // must be spelled FieldName and Content.
            return JsonSerializer.Deserialize<List<BaseStep>>(jsonContent);
        }
    }
}
