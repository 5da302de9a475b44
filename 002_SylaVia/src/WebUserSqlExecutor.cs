using System;
using System.Data;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
    public static class WebUserSqlExecutor
    {

        #region   [ + ]   ВЫБОРКА: ДАННЫЕ ИЗ УД, НЕ ИЗМЕНЯЕТ БД
        /// <summary>
        /// Выполняет запрос select для одного значения ячейки.
        /// Преобразует значение в тип <typeparamref name="T"/>
        /// </summary>
        public async static Task<T> ExecuteScalarAsync<T>(
                TargetDatabaseInfo tbi,
                string query,
                [CallerMemberName] string caller = ""
            )
        {
            SqlQueries.VerifySqlQuery( query, caller ); //Бросит исключение, если ошибка
            
            using( var con = new OleDbConnection( tbi.ConnectionString ) ) 
            {
                await con.OpenAsync();
                using( var cmd = new OleDbCommand( query, con ) )
                    return EdConvert.TryConvertToUnsafe<T>( await cmd.ExecuteScalarAsync() );
            }
        }

        /// <summary>
        /// Выполняет запрос select для возврата таблицы.
        /// </summary>
        public async static Task<DataTable> ExecuteQueryAsync(
                TargetDatabaseInfo tbi,
                string query,
                [CallerMemberName] string caller = ""
            )
        {
            SqlQueries.VerifySqlQuery( query, caller ); //Бросит исключение, если ошибка
            var dt = new DataTable();
            using( var con = new OleDbConnection( tbi.ConnectionString ) ) 
            {
                await con.OpenAsync();
                using( var da = new OleDbDataAdapter( query, con ) )
                    da.Fill( dt );
            }
            return dt;
        }

        /// <summary>
        /// Выполняет запрос select для одного значения ячейки на подключении web-пользователя текущей БД СЭД.
        /// Значения передаются параметрами (?) в порядке их следования в запросе
        /// </summary>
        public async static Task<T> ExecuteScalarAsync<T>( string query, params object[] values )
        {
            using( var con = new OleDbConnection( HeadWrapper.ConnectionStringForWebUser ) )
            {
                await con.OpenAsync();
                using( var cmd = new OleDbCommand( query, con ) )
                {
                    foreach( var value in values )
                        cmd.Parameters.AddWithValue( "?", value );
                    return EdConvert.TryConvertTo<T>( await cmd.ExecuteScalarAsync() );
                }
            }
        }
        #endregion


        #region   [ + ]   ИЗМЕНЕНИЕ ДАННЫХ НА СЕРВЕРЕ от пользователя
        /// <summary>
        /// Выполняет запрос UPDATE для обновления данных у пользователя. По умолчанию
        /// работает строка подключения для WebUser
        /// </summary>
        public async static Task UpdateHWAsync( string query, [CallerMemberName] string caller = "" )
        {
            SqlQueries.VerifySqlQuery( query, caller ); //Бросит исключение, если ошибка

            using( var con = new OleDbConnection( HeadWrapper.ConnectionStringForWebUser ) ) 
            {
                await con.OpenAsync();

                using( var cmd = new OleDbCommand( query, con ) )
                    if( await cmd.ExecuteNonQueryAsync()==0 )
                        throw new Exception( query+"\r\n\r\nЗаписей изменено: 0, проверьте условие where");
            }
        }
        #endregion


        #region   [ + ]   ФАЙЛЫ: ВЫГРУЗКА ИЗ СЕРВЕРА
        /// <summary>
        /// Экспериментальная функция. Выгружает файл из контента, если там загружены чанки файла
        /// </summary>
        /// <param name="fileIsn">isn файла, кторый требуется выгрузить</param>
        public async static Task UnloadFileAsync( int fileIsn ) {
            using( var con = new OleDbConnection( HeadWrapper.ConnectionStringForWebUser ) ) {
                await con.OpenAsync();

                var sql = new OleDbCommand( "select * from file_contents2 where isn_ref_file=?", con );
                sql.Parameters.AddWithValue( "isn_ref_file", fileIsn );
                var rdr = await sql.ExecuteReaderAsync();

                while( await rdr.ReadAsync() ) {
                    var nm = System.IO.Path.Combine( @"D:\test", String.Format( "{0}.{1}", fileIsn, rdr[ 1 ] ) );
                    dynamic content = rdr[ 2 ];
                    System.IO.File.WriteAllBytes( nm, content );
                }

                rdr.Close();
            }
        }


        #endregion


        #region   [ + ]   РАЗНОЕ: ПРОВЕРКА СВЯЗИ, MODIFICATIONS
        /// <summary>
        /// Проверяет подключение по кнопке "Подключиться"
        /// </summary>
        public async static Task CheckConnectionAsync() {
            using( var con = new OleDbConnection( HeadWrapper.ConnectionStringForWebUser ) ) {
                await con.OpenAsync();

                using( var sql = new OleDbCommand( "select * from delo_owner", con ) )
                    await sql.ExecuteScalarAsync();
                con.Close();
            }
        }
        #endregion

    }
}
