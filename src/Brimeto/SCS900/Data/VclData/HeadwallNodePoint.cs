/*
 * Builds a utility node point that resolves its headwall material once, at construction. The
 * node's project supplies a site improvement material collection, which is searched with the
 * node's material properties.
 */
using System;
using Brimeto.SCS900.Framework.Data;
using Brimeto.Vce.Core.Components;
using Brimeto.Vce.Data.Construction.Materials;
using Brimeto.Vce.Gem;
using Brimeto.Vce.Utility;

namespace Brimeto.SCS900.Data.VclData
{
	internal class HeadwallNodePoint : UtilityNodePoint, IGCPoint, IGCShapeObject, INLPointLocation, IEquatable<IGCShapeObject>, Brimeto.Notelib.INLFormattableSmartString, IGCUtilityNodePoint, IGCUtilityObject, IGCUtilityNodeHeadwall
	{
		private HeadwallSiteI headwall;

		public HeadwallNodePoint(VclDocument document, double x, double y, double z, string name, string description, UtilityNode node)
			: base(document, x, y, z, name, description, node)
		{
			SiteImprovementMaterialCollection siteImprovementMaterialCollection = TakeoffSettings.ProvideSiteImprovementMaterialCollection(node.MyProject());
			// The lookup result is cast directly, so a material that is not a HeadwallSiteI throws
			// InvalidCastException here.
			headwall = (HeadwallSiteI)siteImprovementMaterialCollection.Lookup(node.MaterialProperties);
		}
	}
}
