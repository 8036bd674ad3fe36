/*
 * Immutable value holding the text a snackbar shows.
 */
namespace Veltalix.Forms;

public readonly struct SnackbarConfiguration
{
    public string Text { get; }

    public SnackbarConfiguration(string text)
    {
        Text = text;
    }
}
