/*
 * A settings window, bound to itself, that on a button click shows in a grid the column values the
 * configured query returns for the entered test ID.
 */
using Microsoft.Win32;
using System.Windows;

namespace SlabPropertyGenerator
{
    /// <summary>
    /// Interaction logic for Configure.xaml
    /// </summary>
    public partial class Configure : Window
    {
        public Configure()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a fresh connection model, so the latest saved settings are used.
            using var model = new PropertyModel(new ConnectionModel());
            resultsGrid.ItemsSource = model.GetProperties(testID.Text);
        }
    }
}
