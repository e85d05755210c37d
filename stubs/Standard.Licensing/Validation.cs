// Stand-in for Standard.Licensing.Validation (see License.cs): the chain of licence checks.
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Standard.Licensing.Validation
{
    public interface IValidationFailure
    {
        string Message { get; set; }
        string HowToResolve { get; set; }
    }

    public class GeneralValidationFailure : IValidationFailure
    {
        public string Message { get; set; }
        public string HowToResolve { get; set; }
    }

    public class LicenseExpiredValidationFailure : GeneralValidationFailure
    {
    }

    public class InvalidSignatureValidationFailure : GeneralValidationFailure
    {
    }

    public interface IStartValidationChain
    {
    }

    public interface IValidationChain : IStartValidationChain
    {
        IStartValidationChain And();
    }

    internal class ValidationChainBuilder : IValidationChain
    {
        private readonly License _license;
        private readonly List<Func<License, IValidationFailure>> _checks = new List<Func<License, IValidationFailure>>();

        internal ValidationChainBuilder(License license)
        {
            _license = license;
        }

        internal IValidationChain Add(Func<License, IValidationFailure> check)
        {
            _checks.Add(check);
            return this;
        }

        /// <summary>
        /// Makes the last added check apply only to licences that match the predicate.
        /// </summary>
        internal IValidationChain LimitLast(Predicate<License> predicate)
        {
            var last = _checks[_checks.Count - 1];
            _checks[_checks.Count - 1] = license => predicate(license) ? last(license) : null;
            return this;
        }

        public IStartValidationChain And()
        {
            return this;
        }

        internal IEnumerable<IValidationFailure> Run()
        {
            foreach (var check in _checks)
            {
                var failure = check(_license);
                if (failure != null)
                    yield return failure;
            }
        }
    }

    public static class LicenseValidationExtensions
    {
        public static IValidationChain ExpirationDate(this IStartValidationChain chain)
        {
            return ((ValidationChainBuilder)chain).Add(license => license.Expiration > DateTime.UtcNow ? null
                : new LicenseExpiredValidationFailure
                {
                    Message = "Срок действия лицензии истёк.",
                    HowToResolve = "Продлите лицензию у поставщика."
                });
        }

        public static IValidationChain Signature(this IStartValidationChain chain, string publicKey)
        {
            return ((ValidationChainBuilder)chain).Add(license => VerifySignature(license, publicKey) ? null
                : new InvalidSignatureValidationFailure
                {
                    Message = "Подпись лицензии не прошла проверку.",
                    HowToResolve = "Подпись не соответствует данным лицензии или ключу продукта: запросите файл лицензии заново."
                });
        }

        public static IValidationChain When(this IValidationChain chain, Predicate<License> predicate)
        {
            return ((ValidationChainBuilder)chain).LimitLast(predicate);
        }

        /// <summary>
        /// Runs every check at once and collects the failures in a list, unlike Standard.Licensing,
        /// whose AssertValidLicense yields failures lazily and runs the checks only as the result
        /// is enumerated.
        /// </summary>
        public static IEnumerable<IValidationFailure> AssertValidLicense(this IValidationChain chain)
        {
            return new List<IValidationFailure>(((ValidationChainBuilder)chain).Run());
        }

        private static bool VerifySignature(License license, string publicKey)
        {
            if (string.IsNullOrEmpty(license.Signature) || string.IsNullOrEmpty(publicKey))
                return false;
            try
            {
                AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey));
                ISigner signer = SignerUtilities.GetSigner("SHA256withECDSA");
                signer.Init(false, key);
                byte[] data = license.SignedData();
                signer.BlockUpdate(data, 0, data.Length);
                return signer.VerifySignature(Convert.FromBase64String(license.Signature));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
