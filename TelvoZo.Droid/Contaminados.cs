/*
 * An empty page type with no content, layout or behaviour.
 */
using Xamarin.Forms;

namespace TelvoZo.Droid
{
    public class Contaminados : ContentPage
    {
    }
}
