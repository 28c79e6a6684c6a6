using System.Windows;

namespace IxteVan.ManageAccounts;

public partial class App : Application
{
}
