#pragma warning disable 1591

using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using ElbeVio.Pos.UI;

namespace ElbeVio.Pos.App.Views {
    
    
    /// <summary>
    /// TablesView
    /// </summary>
    public partial class TablesView : global::Avalonia.Controls.UserControl {
        private static void vc(TablesView view)
        {
            if (va != null)
            {
                va(view);
                return;
            }
            vb(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), view);
        }

        private partial class XamlClosure_27 {
            public static object Build_1(IServiceProvider serviceProvider)
            {
                var ring = new Border();
                ((ISupportInitialize)ring).BeginInit();
                ring.Classes.Add("tableRing");
                ring.BindClass("selected", PropertyBinding<TableTileVm>("IsSelected", vm => vm.IsSelected, typeof(bool)), null);

                var button = new Button();
                ((ISupportInitialize)button).BeginInit();
                ring.Child = button;
                button.Classes.Add("table");
                button.BindClass("occupied", PropertyBinding<TableTileVm>("IsOccupied", vm => vm.IsOccupied, typeof(bool)), null);
                button.BindClass("bill", PropertyBinding<TableTileVm>("HasUnpaid", vm => vm.HasUnpaid, typeof(bool)), null);
                button.BindClass("pending", PropertyBinding<TableTileVm>("HasPending", vm => vm.HasPending, typeof(bool)), null);
                button.Bind(TemplatedControl.CornerRadiusProperty, PropertyBinding<TableTileVm>("CornerRadius", vm => vm.CornerRadius, typeof(CornerRadius)));
                button.Bind(Button.CommandProperty, PropertyBinding<TableTileVm>("ClickCommand", vm => vm.ClickCommand, typeof(System.Windows.Input.ICommand)));
                button.Bind(AutomationProperties.NameProperty, PropertyBinding<TableTileVm>("Name", vm => vm.Name, typeof(string)));

                var viewbox = new Viewbox();
                ((ISupportInitialize)viewbox).BeginInit();
                button.Content = viewbox;
                viewbox.StretchDirection = StretchDirection.DownOnly;

                var stack = new StackPanel();
                ((ISupportInitialize)stack).BeginInit();
                viewbox.Child = stack;
                stack.Spacing = 2d;
                stack.HorizontalAlignment = HorizontalAlignment.Center;
                stack.Margin = new Thickness(6d, 0d, 6d, 0d);

                var bigLabel = new TextBlock();
                ((ISupportInitialize)bigLabel).BeginInit();
                stack.Children.Add(bigLabel);
                SetFontSize(bigLabel, "FontSizeLead");
                bigLabel.FontWeight = FontWeight.Bold;
                bigLabel.HorizontalAlignment = HorizontalAlignment.Center;
                bigLabel.Bind(TextBlock.TextProperty, PropertyBinding<TableTileVm>("BigLabel", vm => vm.BigLabel, typeof(string)));
                ((ISupportInitialize)bigLabel).EndInit();

                var subtitle = new TextBlock();
                ((ISupportInitialize)subtitle).BeginInit();
                stack.Children.Add(subtitle);
                SetFontSize(subtitle, "FontSizeSmall");
                subtitle.FontWeight = FontWeight.SemiBold;
                subtitle.HorizontalAlignment = HorizontalAlignment.Center;
                subtitle.Bind(TextBlock.TextProperty, PropertyBinding<TableTileVm>("Subtitle", vm => vm.Subtitle, typeof(string)));
                subtitle.Bind(Visual.IsVisibleProperty, PropertyBinding<TableTileVm>("HasSubtitle", vm => vm.HasSubtitle, typeof(bool)));
                ((ISupportInitialize)subtitle).EndInit();

                var status = new TextBlock();
                ((ISupportInitialize)status).BeginInit();
                stack.Children.Add(status);
                SetFontSize(status, "FontSizeCaption");
                status.Opacity = 0.85d;
                status.HorizontalAlignment = HorizontalAlignment.Center;
                status.Bind(TextBlock.TextProperty, PropertyBinding<TableTileVm>("Status", vm => vm.Status, typeof(string)));
                ((ISupportInitialize)status).EndInit();

                ((ISupportInitialize)stack).EndInit();
                ((ISupportInitialize)viewbox).EndInit();
                ((ISupportInitialize)button).EndInit();
                ((ISupportInitialize)ring).EndInit();
                return ring;
            }

            public static object Build_2(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                ((ISupportInitialize)panel).BeginInit();
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                panel.SetValue(StackPanel.SpacingProperty, 4d, BindingPriority.Template);
                ((ISupportInitialize)panel).EndInit();
                return panel;
            }

            public static object Build_3(IServiceProvider serviceProvider)
            {
                var button = new Button();
                ((ISupportInitialize)button).BeginInit();
                button.Classes.Add("segment");
                button.Classes.Add("compact");
                button.BindClass("selected", PropertyBinding<OrderingModeVm>("IsSelected", vm => vm.IsSelected, typeof(bool)), null);
                button.Bind(ContentControl.ContentProperty, PropertyBinding<OrderingModeVm>("Title", vm => vm.Title, typeof(string)));
                button.Bind(Button.CommandProperty, PropertyBinding<OrderingModeVm>("SelectCommand", vm => vm.SelectCommand, typeof(System.Windows.Input.ICommand)));
                ((ISupportInitialize)button).EndInit();
                return button;
            }

            private static CompiledBinding PropertyBinding<TSource>(string name, Func<TSource, object> getter, Type propertyType)
                => new CompiledBinding(new CompiledBindingPathBuilder()
                    .Property(new ClrPropertyInfo(name, o => getter((TSource)o), null, propertyType), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());

            private static void SetFontSize(TextBlock textBlock, string resourceKey)
                => textBlock.Bind(TextBlock.FontSizeProperty, textBlock.GetResourceObservable(resourceKey));
        }
    }
}

#pragma warning restore 1591
