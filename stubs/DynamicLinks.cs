// Stand-in for the Firebase Dynamic Links service, which can't be had here: the long link is built here, and a
// short link is the link's domain with a new random path. Only the members that GiftCreator calls.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Firebase.DynamicLinks {
	public class IOSParameters {
		public string BundleId;
		public IOSParameters(string bundleId) { BundleId = bundleId; }
	}

	public class AndroidParameters {
		public string PackageName;
		public AndroidParameters(string packageName) { PackageName = packageName; }
	}

	public class SocialMetaTagParameters {
		public string Title, Description;
		public Uri ImageUrl;
	}

	public class DynamicLinkComponents {
		public Uri Link;
		public string DomainUriPrefix;
		public IOSParameters IOSParameters;
		public AndroidParameters AndroidParameters;
		public SocialMetaTagParameters SocialMetaTagParameters;

		public DynamicLinkComponents(Uri link, string domainUriPrefix) {
			Link = link;
			DomainUriPrefix = domainUriPrefix.Contains("://") ? domainUriPrefix : "https://" + domainUriPrefix;
		}

		public Uri LongDynamicLink => new Uri(string.Concat(DomainUriPrefix, "/?link=", Uri.EscapeDataString(Link.AbsoluteUri),
			"&apn=", Uri.EscapeDataString(AndroidParameters.PackageName), "&ibi=", Uri.EscapeDataString(IOSParameters.BundleId),
			"&st=", Uri.EscapeDataString(SocialMetaTagParameters.Title), "&sd=", Uri.EscapeDataString(SocialMetaTagParameters.Description),
			"&si=", Uri.EscapeDataString(SocialMetaTagParameters.ImageUrl.AbsoluteUri)));
	}

	public enum DynamicLinkPathLength { Short, Unguessable }

	public class DynamicLinkOptions {
		public DynamicLinkPathLength PathLength;
	}

	public class ShortDynamicLink {
		public Uri Url;
		public IEnumerable<string> Warnings;
	}

	public static class DynamicLinks {
		const string PathCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		public static Task<ShortDynamicLink> GetShortLinkAsync(DynamicLinkComponents components, DynamicLinkOptions options) {
			// Firebase asks its service for the short link; this stub makes the link locally as an
			// already finished task, with a random path of 17 characters for Unguessable and 4
			// otherwise.
			var path = RandomNumberGenerator.GetString(PathCharacters, options.PathLength == DynamicLinkPathLength.Unguessable ? 17 : 4);
			return Task.FromResult(new ShortDynamicLink { Url = new Uri(components.DomainUriPrefix + "/" + path), Warnings = new List<string>() });
		}
	}
}
