/*
 * Provides ready-made IModifyOptions that pair a Scope (run, section or single element) with a
 * flag for modifying in order. The static factory returns a new instance on every call, so a
 * caller can change its settable properties without affecting anyone else's options.
 */
using ValmeLia.UIApp.Models.Enums;
using ValmeLia.UIApp.Abstractions;

namespace ValmeLia.UIApp.Services;

public class ModifyRunUnorderedOption : IModifyOptions
{
    public bool ModifyInOrder { get; set; } = false;
    public Scope Scope { get; set; } = Scope.Run;
}

public class ModifyRunOrderedOption : IModifyOptions
{
    public Scope Scope { get; set; } = Scope.Run;
    public bool ModifyInOrder { get; set; } = true;
}

public class ModifySectionUnorderedOption : IModifyOptions
{
    public bool ModifyInOrder { get; set; } = false;
    public Scope Scope { get; set; } = Scope.Section;
}

public class ModifySectionOrderedOption : IModifyOptions
{
    public Scope Scope { get; set; } = Scope.Section;
    public bool ModifyInOrder { get; set; } = true;
}

/// <summary>
/// The single-element option has ModifyInOrder false, and there is no ordered counterpart for it.
/// </summary>
public class ModifySingleOption : IModifyOptions
{
    public bool ModifyInOrder { get; set; } = false;
    public Scope Scope { get; set; } = Scope.SingleElement;
}

public static class ModifyOptionsFactory
{
    /// <summary>
    /// Each factory method only instantiates the matching class; all the settings come from that
    /// class's property initializers.
    /// </summary>
    public static IModifyOptions CreateModifyRunUnorderedOption()
    {
        return new ModifyRunUnorderedOption();
    }
    public static IModifyOptions CreateModifyRunOrderedOption()
    {
        return new ModifyRunOrderedOption();
    }
    public static IModifyOptions CreateModifySectionUnorderedOption()
    {
        return new ModifySectionUnorderedOption();
    }
    public static IModifyOptions CreateModifySectionOrderedOption()
    {
        return new ModifySectionOrderedOption();
    }
    public static IModifyOptions CreateModifySingleOption()
    {
        return new ModifySingleOption();
    }
}
