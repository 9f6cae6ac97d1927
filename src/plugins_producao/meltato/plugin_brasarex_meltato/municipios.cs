/*
 * Reads a semicolon-separated municipality list once into a shared static list, then returns a
 * code for an exact name, preferring a match in the given state. Carrega must run before Pesquisa,
 * which reads the list unchecked.
 */
using System;
using System.Collections;
using System.IO;

namespace plugins
{
	internal class Municipio
	{
		// Dados:
		public string codigo;
		public string nomeUf;	// "nome-uf"

		// Calculados:
		public string nome;
		public string uf;

		// Estática:
		private static ArrayList municipios = null;

		public static void Carrega()
		{
			// Returns early so the file is read only once.
			if (municipios != null)
				return;

			// Ao invés de embarcar o arquivo na DLL, sendo que já existe na área do plugin, ...
			StreamReader sr = new StreamReader("municipios_brasarex_meltato.txt");

			municipios = new ArrayList();

			for (string linha; (linha = sr.ReadLine()) != null;)
			{
				string[] campos = linha.Split(';');

				if (campos.Length < 2)
					continue;

				Municipio m = new Municipio();

				m.codigo = campos[0].Trim();
				m.nomeUf = campos[1].Trim().ToUpper();

				// The last two characters become uf, so "SANTOS SP" gives nome "SANTOS" and uf
				// "SP".
				m.nome = m.nomeUf.Substring(0, m.nomeUf.Length - 2).Trim();
				m.uf   = m.nomeUf.Substring(m.nomeUf.Length - 2);

				municipios.Add(m);
			}

			sr.Close();
		}

		public static string Pesquisa(string nome, string UfTomador)
		{
			if (UfTomador != null)
			{
				UfTomador = UfTomador.Trim().ToUpper();

				foreach (Municipio m in municipios)
					if (m.uf.Equals(UfTomador) && m.nome.Equals(nome))
						return m.codigo;
			}

			// Falls back to the first name match in any state.
			foreach (Municipio m in municipios)
				if (m.nome.Equals(nome))
					return m.codigo;

			// Names are stored upper-cased and compared exactly, so lower-case input reaches this.
			return "0000";
		}
	}
}
