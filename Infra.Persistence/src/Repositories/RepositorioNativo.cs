/*
 * Base for repositories that run hand-written SQL through a FabricaDeConexao. It builds SELECT and
 * DELETE text from the Tabela and ColunaId a subclass supplies and turns rows into T with the
 * subclass's reader mapping. Insert and update SQL, their parameters and Salve are left to
 * subclasses, which can use the protected Cadastre and Atualize. Id lookups bind a parameter named
 * after the id column, while filters take a raw WHERE fragment plus the caller's parameters.
 */
using Infra.Converters;
using Infra.Lists.Enums;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Data;
using Infra.Persistence.Factories;

namespace Infra.Persistence.Repositories
{
    public abstract class RepositorioNativo<T>
    {
        /// <summary>
        /// Created once per repository and returned by every ObtenhaConexao call, so all statements
        /// of an instance share it.
        /// </summary>
        private readonly FabricaDeConexao _fabricaDeConexao;

        public RepositorioNativo(string conexao, DatabaseType tipoDeBanco)
        {
            _fabricaDeConexao = new FabricaDeConexao(conexao, tipoDeBanco);
        }

        public virtual T Consulte<TId>(TId id)
        {
            var conexao = ObtenhaConexao();
            // The name ":" plus ColunaId matches the placeholder ObtenhaSqlConsultePorId writes.
            // For example, ColunaId "ID" gives "WHERE ID = :ID", bound by ":ID". Only the first
            // mapped row is returned.
            var registro = conexao.ObtenhaPrimeiro<T>(ObtenhaSqlConsultePorId().ToString(), ObtenhaMapeamentoDoBanco(), new Parametro[] { new Parametro() { Nome =  string.Format(":{0}", ColunaId), Valor = id } });
            return registro; 
        }

        public virtual T Consulte(string clausulaWhere, params Parametro[] parametros)
        {
            var conexao = ObtenhaConexao();
            // clausulaWhere is appended verbatim after "SELECT * FROM Tabela WHERE", so its
            // placeholders must match the names in parametros.
            var registro = conexao.ObtenhaPrimeiro<T>(ObtenhaSqlConsulteTodos().AppendLine(" WHERE ").AppendLine(clausulaWhere).ToString(), ObtenhaMapeamentoDoBanco(), parametros);
            return registro;
        }

        public virtual IEnumerable<T> ConsulteListaComFiltro(string clausulaWhere, params Parametro[] parametros)
        {
            var conexao = ObtenhaConexao();
            var registros = conexao.ObtenhaRegistros<T>(ObtenhaSqlConsulteTodos().AppendLine(" WHERE ").AppendLine(clausulaWhere).ToString(), ObtenhaMapeamentoDoBanco(), parametros);
            return registros;
        }

        public virtual IEnumerable<T> ConsultePorIds<TId>(IEnumerable<TId> ids)
        {
            var conexao = ObtenhaConexao();
            // Binds no parameters because CrieCriterioIn writes the ids into the SQL as literals,
            // in IN groups of 999 joined by OR. ToList hands it a new list, so the ranges it
            // removes leave the caller's sequence untouched.
            var registros = conexao.ObtenhaRegistros<T>(ObtenhaSqlConsultePorIds(ids).ToString(), ObtenhaMapeamentoDoBanco(), new Parametro[] { });
            return registros;
        }

        public virtual IEnumerable<T> ConsulteTodos()
        {
            var conexao = ObtenhaConexao();
            var registros = conexao.ObtenhaRegistros<T>(ObtenhaSqlConsulteTodos().ToString(), ObtenhaMapeamentoDoBanco(), new Parametro[] { });
            return registros;
        }

        public virtual void Exclua<TId>(TId id)
        {
            var conexao = ObtenhaConexao();
            // Uses the same ":"+ColunaId name as the placeholder in ObtenhaSqlExcluaPorId.
            conexao.Execute(ObtenhaSqlExcluaPorId().ToString(), new Parametro[] { new Parametro() { Nome = string.Format(":{0}",ColunaId), Valor = id } });
        }

        public virtual void Exclua(string clausulaWhere, params Parametro[] parametros)
        {
            var conexao = ObtenhaConexao();
            conexao.Execute(ObtenhaSqlExclua().AppendLine(" WHERE ").AppendLine(clausulaWhere).ToString(), parametros);
        }

        public virtual bool RegistroExiste<TId>(TId id)
        {
            var conexao = ObtenhaConexao();
            // Reuses the by-id SELECT and parameter, so existence follows the same WHERE as
            // Consulte.
            return conexao.RegistrosExiste(ObtenhaSqlConsultePorId().ToString(), new Parametro[] { new Parametro() { Nome = string.Format(":{0}", ColunaId), Valor = id } });
        }
        #region Metodos internos

        protected virtual void Atualize(T conceito)
        {
            var conexao = ObtenhaConexao();
            // The UPDATE text may vary per entity, but its parameters come from the same
            // ObtenhaParametrosParaSalvar as inserts, so both statements must use the placeholder
            // names it produces.
            conexao.Execute(ObtenhaSqlAtualize(conceito).ToString(), ObtenhaParametrosParaSalvar(conceito));
        }

        protected virtual void Cadastre(T conceito)
        {
            var conexao = ObtenhaConexao();
            conexao.Execute(ObtenhaSqlInsira().ToString(), ObtenhaParametrosParaSalvar(conceito));
        }

        #endregion
        #region Template Methods

        protected abstract string ColunaId { get; }

        protected abstract string Tabela { get; }

        public abstract void Salve(T conceito);

        protected abstract Func<IDataReader, T> ObtenhaMapeamentoDoBanco();

        protected abstract Parametro[] ObtenhaParametrosParaSalvar(T conceito);

        protected abstract StringBuilder ObtenhaSqlAtualize(T conceito);

        protected abstract StringBuilder ObtenhaSqlInsira();

        #endregion
        #region Utilitários

        protected TTipo Converta<TTipo>(object valor)
        {
            return ConversorDeObjetos.ConvertaPara<TTipo>(valor);
        }

        protected int ConvertaBoolean(bool valor)
        {
            return valor ? 1 : 0;
        }

        protected FabricaDeConexao ObtenhaConexao()
        {
            return _fabricaDeConexao;
        }

        protected long ObtenhaSequencial(string sequencial)
        {
            var conexao = ObtenhaConexao();
            // Oracle syntax: reads the next value of the named sequence from DUAL. The name is
            // inserted into the text unchanged.
            return conexao.ObtenhaValor<long>(string.Format("SELECT {0}.NEXTVAL FROM DUAL", sequencial));
        }

        protected virtual StringBuilder ObtenhaSqlConsultePorId()
        {
            var sql = ObtenhaSqlConsulteTodos();
            // ObtenhaSqlConsulteTodos returns a new StringBuilder on each call, so appending the
            // WHERE here never alters another query.
            sql.AppendFormat(" WHERE {0} = :{0}", ColunaId); 

            return sql;
        }

        protected virtual StringBuilder ObtenhaSqlConsultePorIds<TId>(IEnumerable<TId> ids)
        {
            var sql = ObtenhaSqlConsulteTodos();
            sql.AppendLine(" WHERE ");
            sql.Append(Utils.GeradorDeSql.CrieCriterioIn<TId>(ColunaId, ids.ToList()));

            return sql;
        }

        protected virtual StringBuilder ObtenhaSqlConsulteTodos()
        {
            var sql = new StringBuilder();
            // Every read builds on this SELECT *, so overriding it changes the by-id, by-ids and
            // filtered queries too.
            sql.AppendFormat("SELECT * FROM {0}", Tabela);
            
            return sql;
        }
        
        protected virtual StringBuilder ObtenhaSqlExclua()
        {
            var sql = new StringBuilder();
            sql.AppendFormat("DELETE FROM {0} ", Tabela);

            return sql;
        }

        protected virtual StringBuilder ObtenhaSqlExcluaPorId()
        {
            var sql = new StringBuilder();
            sql.AppendFormat("DELETE FROM {0} WHERE {1} = :{1}", Tabela, ColunaId);

            return sql;
        }
        #endregion
    }
}
