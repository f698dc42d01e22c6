using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Android.Runtime;
using Talratix.Droid;
using Talratix.Droid.Activities;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Tests.Cloud;
using Xunit;

namespace Talratix.Tests.Droid
{
    [Collection("AppContext")]
    public class MainActivityTests
    {
        [Fact]
        public void AppStartsAndMainActivityAttachesTheHomeSectionRoot()
        {
            using (var cloud = new CloudListener(c => (404, "{\"name\":\"NotFound\"}")))
            {
                ClientDefaults.InitialCentralUri = cloud.BaseUri;
                var app = (Application)Activator.CreateInstance(typeof(Application), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Android.App.Application.Start(app);

                app.StartActivity(typeof(MainActivity));

                BaseSectionRootFragment root = null;
                var waited = Stopwatch.StartNew();
                while ((root == null || root.View == null) && waited.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(50);
                    var activity = Android.App.ActivityHost.Current as MainActivity;
                    root = activity?.SupportFragmentManager.FindFragmentById(Resource.Id.fragment_container) as BaseSectionRootFragment;
                }

                Assert.NotNull(root);
                Assert.True(root.IsAdded);
                Assert.NotNull(root.View);
            }
        }
    }
}
