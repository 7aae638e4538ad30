/*
 * Reads packages, programs and applications from an SCCM server's WMI provider using the stored
 * address and credentials. Every query opens and connects its own scope: the bare root\sms
 * namespace yields the site code, and the per-site namespace then serves the other classes.
 * Programs get package names by PackageId, and applications are appended after them in one list.
 * COM connection failures become SccmServerConnectionException, and each item read is also written
 * to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

using BraviDor.SccmConnector.Exceptions;
using BraviDor.SccmConnector.Models;
using BraviDor.SccmConnector.Utilities;

namespace BraviDor.SccmConnector
{
    public class SccmConnectorService
    {
        /// <summary>
        /// Filled with the WMI class name through string.Format when that class yields no instance.
        /// </summary>
        private const string NoClassMessage = "Server did not expose valid '{0}' class.";
        private readonly string _serverUrl;
        private readonly string _username;
        private readonly string _password;

        /// <summary>
        /// The three values are copied once and reused for every scope this instance opens; null
        /// values are passed on as they are.
        /// </summary>
        public SccmConnectorService(InboundServerVariables serverVariables) {
            _serverUrl = serverVariables.ServerUrl;
            _username = serverVariables.UserName;
            _password = serverVariables.Password;
        }

        /// <summary>
        /// Opens and connects a root-level scope only to prove the server and credentials work; the
        /// scope is then dropped.
        /// </summary>
        public void ConnectToSccm()
        {
            GetManagementScope();
        }

        public List<ISccmProgram> GetCombinedSccmPrograms()
        {
            // The site code must be read first because every per-site namespace path is built from
            // it.
            var siteCode = GetSiteCodeFromSccm();
            
            return GetCombinedSccmProgramsCollection(siteCode);
        }

        private string GetSiteCodeFromSccm()
        {
            var managementScope = GetManagementScope();

            const string className = "SMS_ProviderLocation";
            
            using var sccmLookupClass = new ManagementClass(managementScope, new ManagementPath(className), null);
            using var instanceCollection = sccmLookupClass.GetInstances();
            
            // Only the first provider location is used and any further instances are ignored; none
            // at all is treated as a misconfigured server.
            var providerLocation = instanceCollection.Cast<ManagementObject>().FirstOrDefault();

            if (providerLocation == null)
            {
                throw new InvalidServerConfigurationException(string.Format(NoClassMessage, className));
            }

            // A null SiteCode value throws NullReferenceException from ToString.
            return providerLocation.Properties["SiteCode"].Value.ToString();
        }

        private List<SccmPackageModel> GetSccmPackages(string siteCode)
        {
            var managementScope = GetManagementScope(siteCode);

            const string className = "SMS_Package";
            
            var results = new List<SccmPackageModel>();

            var query = new WqlObjectQuery("select * from " + className);

            using var searcher = new ManagementObjectSearcher(managementScope, query);
            using var packages = searcher.Get();

            // Each row becomes one package; a null Name or PackageID value throws from ToString
            // and stops the whole read.
            foreach (ManagementBaseObject package in packages) {
                var sccmPackage = new SccmPackageModel
                {
                    PackageName = package.Properties["Name"].Value.ToString(),
                    PackageId = package.Properties["PackageID"].Value.ToString(),
                };

                results.Add(sccmPackage);

                Console.WriteLine("Package name: " + sccmPackage.PackageName + ". Package id: " + sccmPackage.PackageId + ".");
            }

            return results;
        }

        private List<ISccmProgram> GetSccmPrograms(string siteCode)
        {
            var managementScope = GetManagementScope(siteCode);

            const string className = "SMS_Program";

            var results = new List<ISccmProgram>();

            var query = new WqlObjectQuery("select * from " + className);

            using var searcher = new ManagementObjectSearcher(managementScope, query);
            using var programs = searcher.Get();

            foreach (ManagementBaseObject program in programs)
            {
                // PackageName stays unset here and is filled later by matching PackageId against
                // the package list.
                var sccmProgram = new SccmProgramModel
                {
                    Name = program.Properties["ProgramName"].Value.ToString(),
                    UniqueId = program.Properties["PackageID"].Value + "-" + program.Properties["ProgramName"].Value,
                    PackageId = program.Properties["PackageID"].Value.ToString(),
                };

                results.Add(sccmProgram);

                Console.WriteLine("Program name: " + sccmProgram.Name + ". Package id: " + sccmProgram.PackageId + ".");
            }

            return results;
        }

        private List<ISccmProgram> GetSccmApplications(string siteCode)
        {
            var managementScope = GetManagementScope(siteCode);

            // Only CI_ID is queried; each application is then loaded in full by its own path
            // below.
            var query = new WqlObjectQuery("select CI_ID from SMS_Application");

            using var searcher = new ManagementObjectSearcher(managementScope, query);
            using var applications = searcher.Get();

            var applicationIds = applications.Cast<ManagementBaseObject>()
                .Select(application => application.Properties["CI_ID"].Value.ToString()).ToList();
            
            var results = new List<ISccmProgram>();

            foreach (var applicationId in applicationIds)
            {
                // For scope path \\srv\root\sms\site_P01 and ID 16777 this gives
                // \\srv\root\sms\site_P01:SMS_Application.CI_ID=16777.
                var applicationPath = $"{managementScope.Path}:SMS_Application.CI_ID={applicationId}";
                using var application = GetCompleteManagementObject(managementScope, applicationPath);

                var sccmApplication = new SccmApplicationModel() 
                {
                    Name = application.Properties["LocalizedDisplayName"].Value.ToString(),
                    PackageId = application.Properties["PackageID"].Value.ToString(),
                    UniqueId = application.Properties["CI_ID"].Value.ToString()
                };

                // Applications have no package join, so their package name is simply their display
                // name.
                sccmApplication.PackageName = sccmApplication.Name;

                Console.WriteLine("Application name: " + sccmApplication.Name + ", package id: " + sccmApplication.PackageId + ".");

                results.Add(sccmApplication);
            }

            return results;
        }

        /// <summary>
        /// Binds a new object to the given scope and path, then Get loads its properties from the
        /// server; errors from Get are not wrapped into the connector's exceptions.
        /// </summary>
        private ManagementObject GetCompleteManagementObject(ManagementScope scope, string objectManagementPath)
        {
            var objMgt = new ManagementObject();

            objMgt.Scope = scope;
            objMgt.Path = new ManagementPath(objectManagementPath);
            objMgt.Get();

            return objMgt;
        }

        /// <summary>
        /// Builds \\server\root\sms, or with site code P01 \\server\root\sms\site_P01, and connects
        /// at once, so each call makes a new connection. Only COMException is converted; other
        /// exceptions pass through unchanged.
        /// </summary>
        private ManagementScope GetManagementScope(string siteCode = "")
        {
            try
            {
                const string rootPath = @"root\sms";
                const string serverPrefix = @"\\";

                var scopeString = serverPrefix + _serverUrl +
                                  @"\" + rootPath +
                                  (string.IsNullOrEmpty(siteCode) ? string.Empty : @"\site_" + siteCode);

                var scope = new ManagementScope(scopeString, GetConnectionOptions());

                scope.Connect();

                return scope;
            }
            catch (COMException exception)
            {
                throw new SccmServerConnectionException(exception.Message, exception);
            }
        }

        private ConnectionOptions GetConnectionOptions()
        {
            // Builds a new options object for each scope, impersonating with the stored username
            // and password.
            return  new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Username = _username,
                Password = _password,
            };
        }

        private List<ISccmProgram> GetCombinedSccmProgramsCollection(string siteCode)
        {
            // Programs come first in the result and applications are appended after them.
            var programs = GetSccmProgramsWithPackageNames(siteCode);

            programs.AddRange(GetSccmApplications(siteCode));
           
            return programs;
        }

        private List<ISccmProgram> GetSccmProgramsWithPackageNames(string siteCode)
        {
            var sccmPackages = GetSccmPackages(siteCode);
            var programs = GetSccmPrograms(siteCode);

            foreach(var program in programs)
            {
                // Linear search for each program; with duplicate package IDs the first package
                // wins, and a program without a match keeps a null PackageName.
                var matchingPackage = sccmPackages.FirstOrDefault(p => p.PackageId == program.PackageId);

                if(matchingPackage != null)
                {
                    program.PackageName = matchingPackage.PackageName;
                }
            }

            return programs;
        }
    }
}
