/*
 * Supplies shared code with native Android image views for sticker names. Each view is sized 200
 * by 200, and its drawable is chosen by matching the requested name against a fixed list.
 */
using Android.Widget;
using Dortatro.Controls;
using Xamarin.Forms;

[assembly: Dependency(typeof(KidsBookTeacher.Droid.Renderers.CustomViewResourceRenderer))]

namespace KidsBookTeacher.Droid.Renderers {
	/// <summary>
	/// Registered as a Xamarin.Forms dependency service, so shared code gets an instance through
	/// DependencyService rather than constructing one.
	/// </summary>
	class CustomViewResourceRenderer : ICustomViewResourceDependencyService {
		public Android.Content.Context CustomContext { get; set; }

		/// <summary>
		/// Ignores the context argument and builds the view on the context stored by
		/// CustomViewEditorRenderer. It can therefore be called usefully only after an image editor
		/// renderer has had its element set.
		/// </summary>
		public object GetCustomView(string imageName,object context) {
			var result = new ImageView(CustomViewEditorRenderer.NativeContext);
			// LayoutParams values are in pixels, so the view is 200 by 200 pixels whatever the
			// screen density.
			result.LayoutParameters=new Android.Views.ViewGroup.LayoutParams( 200, 200);
			// The comparisons are exact and case-sensitive, and each name maps to the drawable of
			// the same name. For example, "v_star" loads Resource.Drawable.v_star, while "V_Star",
			// an unlisted name or null matches no branch.
			if (imageName == "v_cloud") {
				result.SetImageResource(Resource.Drawable.v_cloud);
			}
			else if (imageName == "v_crown") {
				result.SetImageResource(Resource.Drawable.v_crown);
			}
			else if (imageName == "v_diamond") {
				result.SetImageResource(Resource.Drawable.v_diamond);
			}
			else if (imageName == "v_glasses") {
				result.SetImageResource(Resource.Drawable.v_glasses);
			}
			else if (imageName == "v_hat") {
				result.SetImageResource(Resource.Drawable.v_hat);
			}
			else if (imageName == "v_hearts") {
				result.SetImageResource(Resource.Drawable.v_hearts);
			}
			else if (imageName == "v_moon") {
				result.SetImageResource(Resource.Drawable.v_moon);
			}
			else if (imageName == "v_star") {
				result.SetImageResource(Resource.Drawable.v_star);
			}
			else if (imageName == "v_strawberry") {
				result.SetImageResource(Resource.Drawable.v_strawberry);
			}
			else if (imageName == "v_sun") {
				result.SetImageResource(Resource.Drawable.v_sun);
			}
			else if (imageName == "v_acorn") {
				result.SetImageResource(Resource.Drawable.v_acorn);
			}
			else if (imageName == "v_branch") {
				result.SetImageResource(Resource.Drawable.v_branch);
			}
			else if (imageName == "v_hedgehog") {
				result.SetImageResource(Resource.Drawable.v_hedgehog);
			}
			else if (imageName == "v_leaf") {
				result.SetImageResource(Resource.Drawable.v_leaf);
			}
			else if (imageName == "v_leaf2") {
				result.SetImageResource(Resource.Drawable.v_leaf2);
			}
			else if (imageName == "v_leaves") {
				result.SetImageResource(Resource.Drawable.v_leaves);
			}
			else if (imageName == "v_mushroom") {
				result.SetImageResource(Resource.Drawable.v_mushroom);
			}
			else if (imageName == "v_mushrooms") {
				result.SetImageResource(Resource.Drawable.v_mushrooms);
			}
			else if (imageName == "v_pumpkin") {
				result.SetImageResource(Resource.Drawable.v_pumpkin);
			}
			else if (imageName == "v_umbrella") {
				result.SetImageResource(Resource.Drawable.v_umbrella);
			}
			else if (imageName == "v_squirrel") {
				result.SetImageResource(Resource.Drawable.v_squirrel);
			}
			else if (imageName == "v_hpumpkin") {
				result.SetImageResource(Resource.Drawable.v_hpumpkin);
			}
			else if (imageName == "v_hpumpkin2") {
				result.SetImageResource(Resource.Drawable.v_hpumpkin2);
			}
			else if (imageName == "v_spider") {
				result.SetImageResource(Resource.Drawable.v_spider);
			}
			else if (imageName == "v_bat") {
				result.SetImageResource(Resource.Drawable.v_bat);
			}
			else if (imageName == "v_witchhat") {
				result.SetImageResource(Resource.Drawable.v_witchhat);
			}
			else if (imageName == "v_ghost") {
				result.SetImageResource(Resource.Drawable.v_ghost);
			}
			else if (imageName == "v_ghost2") {
				result.SetImageResource(Resource.Drawable.v_ghost2);
			}
			else if (imageName == "v_potion") {
				result.SetImageResource(Resource.Drawable.v_potion);
			}
			else if (imageName == "v_couldron") {
				result.SetImageResource(Resource.Drawable.v_couldron);
			}
			else if (imageName == "v_castle") {
				result.SetImageResource(Resource.Drawable.v_castle);
			}
			else if (imageName == "v_broom") {
				result.SetImageResource(Resource.Drawable.v_broom);
			}
			// An unmatched name still returns the sized ImageView, just with no image set. The
			// return type is object, so callers must cast it back to an Android view.
			return result;
        }
    }
}
