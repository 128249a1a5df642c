/*
 * Builds a Xamarin.Forms content page from its XAML. The constructor calls InitializeComponent,
 * which loads the XAML at runtime when a resource loader or XAML file provider can supply it.
 * Otherwise it only registers diagnostic source info and attaches a name scope to the page.
 */
#pragma warning disable CS0108
#pragma warning disable CS0105
#pragma warning disable CS0162
namespace KidsBookTeacher.Pages.Classroom
{

  [global::Xamarin.Forms.Xaml.XamlFilePathAttribute ("Pages\\Classroom\\DocumentEditorPage.xaml")]
  [global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
  public class DocumentEditorPage : global::Xamarin.Forms.ContentPage
  {
    public DocumentEditorPage ()
    {
      InitializeComponent ();
    }

    [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private void InitializeComponent ()
    {
      // If the ResourceLoader can provide content for this page's XAML path in its assembly, the
      // page is built from that content at runtime and the remaining steps are skipped.
      if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor (new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = global::System.Reflection.IntrospectionExtensions.GetTypeInfo (typeof (DocumentEditorPage)).Assembly.GetName (), ResourcePath = "Pages/Classroom/DocumentEditorPage.xaml", Instance = this })) {
        __InitComponentRuntime ();
        return;
      }
      // Same early runtime load when a XAML file provider is set and returns content for this
      // type.
      if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider (GetType ()) != null) {
        __InitComponentRuntime ();
        return;
      }
      var page___ = this;
      
      global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo (page___, new global::System.Uri ("Pages\\Classroom\\DocumentEditorPage.xaml" + ";assembly=" + "KidsBookTeacher", global::System.UriKind.RelativeOrAbsolute), 2, 2);
      // Reuses the page's existing name scope or creates a new one, so named elements resolve
      // against this page.
      var nameScope___ = global::Xamarin.Forms.Internals.NameScope.GetNameScope(page___) ?? new global::Xamarin.Forms.Internals.NameScope();
      global::Xamarin.Forms.Internals.NameScope.SetNameScope(page___, nameScope___);
    }

    void __InitComponentRuntime ()
    {
      // Parses the XAML found for this type and applies it to this instance.
      global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(DocumentEditorPage));
    }
  }
}
