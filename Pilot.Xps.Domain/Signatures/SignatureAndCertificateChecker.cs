/*
 * Validates signer certificates and XPS digital signatures. A certificate passes only if a lenient
 * chain build and then a strict build both succeed. A signature is verified against its embedded
 * signer certificate when there is one.
 */
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;

namespace Pilot.Xps.Domain.Signatures
{
	internal class SignatureAndCertificateChecker
	{
		public bool CheckCertificate(X509Certificate certificate)
		{
			var certificate2 = new X509Certificate2(certificate);

			var certChain = new X509Chain
			{
				ChainPolicy =
				{
					RevocationMode = X509RevocationMode.NoCheck,
					VerificationFlags =
						X509VerificationFlags.IgnoreNotTimeValid |
						X509VerificationFlags.AllowUnknownCertificateAuthority
				}
			};

			// The lenient build ignores revocation, validity dates and unknown roots; the strict
			// build runs only after it passes, rechecking revocation online with no allowances.
			var firstResult = certChain.Build(certificate2);

			var secondResult = false;
			if (firstResult)
			{
				certChain.Reset();
				certChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
				certChain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
				secondResult = certChain.Build(certificate2);
			}

			return firstResult & secondResult;
		}

		/// <summary>
		/// With no embedded signer certificate, verification falls back to the parameterless
		/// Verify.
		/// </summary>
		public bool CheckSignature(XpsDigitalSignature signature)
		{
			if (signature.SignerCertificate != null)
			{
				var certificate = new X509Certificate2(signature.SignerCertificate);
				return signature.Verify(certificate) == VerifyResult.Success;
			}

			return signature.Verify() == VerifyResult.Success;
		}
	}
}
