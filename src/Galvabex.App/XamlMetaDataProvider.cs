namespace Galvabex.App.Galvabex_App_XamlTypeInfo
{
    /// <summary>
    /// The XAML types App answers for. Written where the XAML compiler cannot run (on Windows it
    /// writes its own from App.xaml); this program declares no XAML types of its own, so every
    /// question goes to the controls' provider.
    /// </summary>
    public sealed class XamlMetaDataProvider : global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        private readonly global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider _controls = new();

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type) => _controls.GetXamlType(type);

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName) => _controls.GetXamlType(fullName);

        public global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions() => _controls.GetXmlnsDefinitions();
    }
}
