// MaterialCoverflow loads its XAML itself (LoadFromXaml), so its XAML has no x:Class; this names
// the resource for the type.
[assembly: Xamarin.Forms.Xaml.XamlResourceId("Veltalix.Forms.src.MaterialCoverflow.xaml", "src/MaterialCoverflow.xaml", typeof(Veltalix.Forms.MaterialCoverflow))]
