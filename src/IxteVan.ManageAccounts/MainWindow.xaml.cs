/*
 * Account manager window bound to a MainViewModel it creates itself.
 */
using System.Windows;
using IxteVan.ManageAccounts.ViewModels;

namespace IxteVan.ManageAccounts;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        DataContext = new MainViewModel();
    }
}
