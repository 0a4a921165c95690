/*
 * Reads the app code and temp path from the context, and a test-environment flag from the
 * configuration service, all at construction; the flag then picks test or production URLs for
 * three hosts.
 */
using CalleLio.Configuration;
using CalleLio.Context;

namespace FenvaRix.Account
{
    public class VelsatecAccountConfiguration
    {
        /// <summary>
        /// Copied once in the constructor, so a later change to the configuration does not switch
        /// hosts for an existing instance.
        /// </summary>
        private readonly bool _isUseTestEnvironment;

        public VelsatecAccountConfiguration(IConfigurationService configurationService,ICalleLioContext context)
        {
           AppCode = context.AppCode;
            QrCodeCachePath = context.PathContext.TempPath;
            _isUseTestEnvironment = configurationService.Debug.UseTestEnvironment;
        }

        /// <summary>
        /// Virtual, so a derived class can replace the values taken from the context.
        /// </summary>
        public virtual string AppCode { get; }

        public virtual string QrCodeCachePath { get; }

        /// <summary>
        /// Test hosts use plain http, production hosts use https.
        /// </summary>
        public string UcHost => _isUseTestEnvironment ? "http://id.test.vendor.example" : "https://id.vendor.example";

        public string UserCenterHost => _isUseTestEnvironment ? "http://account.test.vendor.example" : "https://account.vendor.example";

        public string EduHost => _isUseTestEnvironment ? "http://edu.test.vendor.example" : "https://edu.vendor.example";
    }
}
