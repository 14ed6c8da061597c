namespace Infra.Lists.Enums
{
    /// <summary>
    /// Databases reached through FabricaDeConexao, RepositorioNativo and DatabaseConfigFactory.
    /// </summary>
    public enum DatabaseType
    {
        ORACLE,
        SQLSERVER
    }
}
