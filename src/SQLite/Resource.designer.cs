#pragma warning disable 1591

namespace PribeRix.DataAccess.SQLite {
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public Resource() {
		}

		public class Attribute {
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute() {
			}
		}
	}
}
#pragma warning restore 1591
