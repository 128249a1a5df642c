using Syncfusion.SfImageEditor.XForms;

namespace Dortatro.Controls
{
    /// <summary>The image editor of the photo editor page, which the platform renders with sticker support.</summary>
    public class CustomImageEditor : SfImageEditor
    {
    }

    /// <summary>Builds the native view of a sticker by its name.</summary>
    public interface ICustomViewResourceDependencyService
    {
        object GetCustomView(string imageName, object context);
    }
}
