/*
 * Stores a path given at construction and exposes it read-only through Path.
 */
namespace ValmeLia.UIApp.Models.SharedParameters;

public class SharedParametersConfiguration(string path)
{
    public string Path => path;
}
