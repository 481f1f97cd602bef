/*
 * An empty ABP module that registers and configures nothing of its own.
 */
using Volo.Abp.Modularity;

namespace Oblalix.Shared.Hosting.AspNetCore;

public class TelvofenSharedHostingAspNetCoreModule : AbpModule;
