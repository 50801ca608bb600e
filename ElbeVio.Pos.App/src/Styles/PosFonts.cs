/*
 * Registers the fonts embedded under Assets/Fonts as a collection named by CollectionKey, and
 * makes the Figtree family in that collection the default font.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Fonts;

namespace ElbeVio.Pos.App.Styles;

/// <summary>La tipografía de la aplicación, incrustada en el ensamblado.</summary>
public static class PosFonts
{
    public const string CollectionKey = "fonts:ElbeVio";
    /// <summary>
    /// The part before '#' has to match CollectionKey, or the default family is not looked up in
    /// the embedded collection.
    /// </summary>
    public const string FamilyName = "fonts:ElbeVio#Figtree";

    public static AppBuilder WithPosFonts(this AppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        return builder
            .ConfigureFonts(fonts => fonts.AddFontCollection(new EmbeddedFontCollection(
                new Uri(CollectionKey, UriKind.Absolute),
                new Uri("avares://ElbeVio.Pos/Assets/Fonts", UriKind.Absolute))))
            .With(new FontManagerOptions { DefaultFamilyName = FamilyName });
    }
}
