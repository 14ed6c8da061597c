/*
 * Checks the SQL text that GeradorDeSql builds for a WHERE condition and for IN lists. It then
 * runs the generated IN criteria, both as raw SQL over generate_series and as NHibernate criteria
 * over saved Pessoa rows, so a criterion is judged by what it matches as well as by how it is
 * written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Infra.Lists.Enums;
using Infra.Persistence.Criterions;
using Infra.Persistence.Factories;
using Infra.Persistence.Repositories;
using Infra.Persistence.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Infra.Tests
{
    /// <summary>
    /// xUnit runs test classes that share a named collection one after another, never in parallel
    /// with each other.
    /// </summary>
    [Collection("NHibernate")]
    public class GeradorDeSqlTests
    {
        [Fact]
        public void CrieCondicaoClausulaWhereMontaInIgualOuIsNull()
        {
            // Single quotes are doubled, so d'ava becomes 'd''ava'. Below, an empty string gives
            // IS NULL rather than = '', and a number is written without quotes.
            Assert.Equal(" IN ('d''ava','b')", GeradorDeSql.CrieCondicaoClausulaWhere(new[] { "d'ava", "b" }));
            Assert.Equal(" IN (1,2)", GeradorDeSql.CrieCondicaoClausulaWhere(JArray.Parse("[1, 2]")));
            Assert.Equal(" IN ('g''ato','cao')", GeradorDeSql.CrieCondicaoClausulaWhere(JArray.Parse("[\"g'ato\",\"cao\"]")));
            Assert.Equal(" = 'o''neil'", GeradorDeSql.CrieCondicaoClausulaWhere("o'neil"));
            Assert.Equal(" = 5", GeradorDeSql.CrieCondicaoClausulaWhere(5));
            Assert.Equal(" IS NULL", GeradorDeSql.CrieCondicaoClausulaWhere(""));
        }

        [Fact]
        public void CrieCriterioInDivideEmListasDe999QueOBancoExecuta()
        {
            var criterio = GeradorDeSql.CrieCriterioIn("g", Enumerable.Range(1, 2500).ToList());

            // Three IN lists for 2500 values fits at most 999 per list: ceil(2500 / 999) = 3, for
            // example 999, 999 and 502.
            Assert.Equal(3, Regex.Matches(criterio, @" IN \(").Count);
            var fabrica = new FabricaDeConexao(Banco.Conexao, DatabaseType.ORACLE);
            // Over g from 1 to 3000, the criterion must match exactly 1 to 2500. The lists
            // therefore have to combine as a union; if they were intersected, the count would be
            // 0.
            Assert.Equal(2500, fabrica.ObtenhaValor<long>("SELECT count(*) FROM generate_series(1, 3000) g WHERE " + criterio));
        }

        [Fact]
        public void CriteriosInDoNHibernateFiltramAConsulta()
        {
            // The values -1500 to -1 are expected to match no row. Together with the two ids added
            // below, they push the list past 1500 entries.
            var valores = Enumerable.Range(-1500, 1500).Select(v => (long) v).ToList();
            using (var repositorio = new Repository<Pessoa>(Banco.Fabrica.OpenSession()))
            {
                // Save returns the new id, which joins the list.
                valores.Add(repositorio.Save(new Pessoa { Nome = "criterio-in" }));
                valores.Add(repositorio.Save(new Pessoa { Nome = "criterio-in" }));
            }

            using (var sessao = Banco.Fabrica.OpenSession())
            {
                var criterio = GeradorDeSql.CrieCriterioInHibernate("Id", new List<long>(valores));
                Assert.Equal(2, sessao.CreateCriteria<Pessoa>().Add(criterio).List().Count);
                var lista = new List<long>(valores);
                // The list is unchanged after CrieCriterioIn, and clearing it afterwards still
                // leaves a criterion that finds both rows. The criterion therefore does not depend
                // on the list once it is built.
                criterio = SplitHibernateIn.CrieCriterioIn("Id", lista);
                Assert.Equal(valores, lista);
                lista.Clear();
                Assert.Equal(2, sessao.CreateCriteria<Pessoa>().Add(criterio).List().Count);
            }
        }
    }
}
