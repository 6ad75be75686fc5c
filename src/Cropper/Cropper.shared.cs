/*
 * Defines a Xamarin.Forms page, constructed from image bytes, exposing a fixed text field.
 */
using Xamarin.Forms;

namespace Cropper
{
public class CropperPage : ContentPage
{
public string Text = "Image cropping in native renderer";

public CropperPage (byte[] imageBytes)
{

}
}
}
