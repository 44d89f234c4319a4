/*
 * Shows a guide HTML page from the application's HTML folder in a WebView2 control and cross-fades
 * the surrounding border when the page changes. WaitUntilReadyAsync creates and configures the web
 * view core. ShowContent picks the page and runs the fades. If the core was never created,
 * navigation is skipped but the fades still run.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Morph;

namespace Views
{
   /// <summary>
   /// Service-Now Extension Guide.
   /// </summary>
   internal sealed partial class ServiceNowExtensionGuide : UserControl
   {
      /// <summary>
      /// Set by every ShowContent call, so a guide whose detail is empty still counts as shown and
      /// makes the next call fade out first.
      /// </summary>
      ChartNote mGuideInstructions;

      public ServiceNowExtensionGuide()
      {
         InitializeComponent();
      }

      async Task InitializeAsync()
      {
         // Without the runtime, the core is never created, and later Navigate calls do nothing.
         if (!WindowHelper.IsWebView2Available())
         {
            return;
         }
         try
         {
            await WebView.EnsureCoreWebView2Async(null);
            
            WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
         }
         catch
         {
         }
      }

      public async Task WaitUntilReadyAsync()
      {
         await InitializeAsync();
      }

      /// <summary>
      /// Shows the guide page.
      /// </summary>
      /// <param name="newGuide">
      /// New guide instructions.
      /// </param>
      public void ShowContent(ChartNote newGuide)
      {
         var  hadGuideInstructions = mGuideInstructions != null;
         mGuideInstructions = newGuide;
         if (string.IsNullOrEmpty(mGuideInstructions.GetDetail()))
         {
            return;
         }
         var fadeIn = new DoubleAnimation(1.0, new TimeSpan(0,0,0,0,250));
         var fadeOut = new DoubleAnimation(0.0, new TimeSpan(0,0,0,0,250));

         var path = Path.Combine(Global.ExeFolderPath, "HTML", mGuideInstructions.GetDetail() + ".html");
         var source = "file:///" + path;

         if (hadGuideInstructions)
         {
            // Web Browser was already on screen
            ContentBorder.Opacity = 1.0;
            // The new page loads only after the 250 ms fade-out ends, so the old page is never
            // replaced while it is still fully visible.
            fadeOut.Completed += (sender, args) =>
            {
               WebView.CoreWebView2?.Navigate(source);
               ContentBorder.BeginAnimation(OpacityProperty, fadeIn);
            };
            ContentBorder.BeginAnimation(OpacityProperty, fadeOut);
         }
         else
         {
            // open Web Browser
            ContentBorder.Opacity = 0.0;
            WebView.CoreWebView2?.Navigate(source);
            ContentBorder.BeginAnimation(OpacityProperty, fadeIn);
         }
      }
   }
}
