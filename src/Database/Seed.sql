-- Seed data: run once by the start, right after the schema is created on a new database.
-- Quoted identifiers, so that the same file runs on SQL Server and on PostgreSQL.

INSERT INTO "T_Languages" ("Code", "Language") VALUES ('es', 'Español');
INSERT INTO "T_Languages" ("Code", "Language") VALUES ('en', 'English');

INSERT INTO "T_Locations" ("Identifier", "Language_ID", "Name") VALUES ('MX01', 1, 'Planta Monterrey');

-- Password: PasswordHasher's hash of "admin".
INSERT INTO "T_Users" ("Username", "Display_Name", "Theme_Color", "Dark_Mode", "Created_Date", "Language_ID", "Location_ID", "Developer", "Sound", "Password")
VALUES ('admin', 'Administrador', 'blue', 0, CURRENT_TIMESTAMP, 1, 1, 1, 1, 'AQAAAAIAAYagAAAAEN0fFD16d9hhdG4IYMrZPpuKLYFfSKk2W6c9VSq5sYABm9Ngt1ItMV3gaPzqdEBvZQ==');

INSERT INTO "T_Translations" ("Parameter", "Value", "Language_ID") VALUES
('HELLO_INPUT', 'Envia hola para empezar de nuevo', 1), ('HELLO_INPUT', 'Send hola to start again', 2),
('RETURN_MESSAGE', 'Regresar', 1), ('RETURN_MESSAGE', 'Go back', 2),
('GENERAL_EMPTY_RESPONSE', 'No encontre una respuesta', 1), ('GENERAL_EMPTY_RESPONSE', 'No answer was found', 2),
('HELLO', 'Hola', 1), ('HELLO', 'Hola', 2),
('WELCOME_MESSAGE', 'Hola $Name$, estas son las opciones disponibles', 1), ('WELCOME_MESSAGE', 'Hello $Name$, these are the options available', 2),
('SELECT_OPTIONS', 'Seleccionar una opcion...', 1), ('SELECT_OPTIONS', 'Select an option...', 2),
('STATUS_LABEL', 'En linea', 1), ('STATUS_LABEL', 'Online', 2),
('LOADING_MESSAGE', 'Escribiendo...', 1), ('LOADING_MESSAGE', 'Typing...', 2),
('JUST_NOW', 'Justo ahora', 1), ('JUST_NOW', 'Just now', 2),
('MINUTES_AGO', 'minutos atras', 1), ('MINUTES_AGO', 'minutes ago', 2),
('HOURS_AGO', 'horas atras', 1), ('HOURS_AGO', 'hours ago', 2),
('YESTERDAY', 'Ayer', 1), ('YESTERDAY', 'Yesterday', 2),
('DAYS_AGO', 'dias atras', 1), ('DAYS_AGO', 'days ago', 2),
('CLEAR_BUTTON', 'Limpiar chat', 1), ('CLEAR_BUTTON', 'Clear chat', 2),
('COLOR_LABEL', 'Color', 1), ('COLOR_LABEL', 'Colour', 2),
('DARK_THEME_LABEL', 'Modo oscuro', 1), ('DARK_THEME_LABEL', 'Dark mode', 2),
('DESCRIPTION_LABEL', 'Descripcion', 1), ('DESCRIPTION_LABEL', 'Description', 2),
('ENGLISH_LABEL', 'Idioma', 1), ('ENGLISH_LABEL', 'Language', 2),
('RESTART_BUTTON', 'Reiniciar chat', 1), ('RESTART_BUTTON', 'Restart chat', 2),
('FEEDBACK_LABEL', 'Dudas o comentarios', 1), ('FEEDBACK_LABEL', 'Questions or feedback', 2),
('USER_PICTURE', 'Foto de perfil', 1), ('USER_PICTURE', 'Profile picture', 2),
('FILTER_PLACEHOLDER', 'Buscar chat...', 1), ('FILTER_PLACEHOLDER', 'Search chats...', 2),
('SUPPORT_LABEL', 'Soporte', 1), ('SUPPORT_LABEL', 'Support', 2),
('SOUND_LABEL', 'Sonido', 1), ('SOUND_LABEL', 'Sound', 2);

INSERT INTO "T_Parameters" ("Name", "Value") VALUES
('ICON_SELECT', '&#x25B6;&#xFE0F;'),
('ROUTE_FILES', 'temp'),
('DEPARTMENT_PICTURES', '/images/chats/');

INSERT INTO "T_Chats" ("Department", "Area", "Avatar", "Description", "Location_ID", "Status", "Global", "Support")
VALUES ('Configuracion', 'Sistemas', 'avatar.png', 'Crea y edita chat bots,sus flujos,y los accesos de los usuarios', 1, 1, 2, 'Ext. 1000');

-- The settings bot: three nodes (IDs 1 to 3), then their flows.
INSERT INTO "T_Flows" ("Name", "Parent", "Category", "Endpoint", "Emoji", "Status", "Prefix", "Chat_ID", "Restriction", "Global", "Language_ID") VALUES
('Chats', 0, 0, NULL, '&#x1F916;', 1, 'Opciones de los chat bots', 1, 0, 2, 1),
('Flujos', 0, 0, NULL, '&#x1F500;', 1, 'Opciones de los flujos', 1, 0, 2, 1),
('Accesos', 0, 0, NULL, '&#x1F511;', 1, 'Opciones de los accesos', 1, 0, 2, 1);

INSERT INTO "T_Flows" ("Name", "Parent", "Category", "Endpoint", "Emoji", "Status", "Prefix", "Chat_ID", "Restriction", "Global", "Language_ID") VALUES
('Crear chat', 1, 1, 'http://localhost:5000/api/Chats/Create', '&#x1F195;', 1, 'Crear un chat bot', 1, 0, 2, 1),
('Editar chat', 1, 1, 'http://localhost:5000/api/Chats/Update', '&#x270F;&#xFE0F;', 1, 'Editar un chat bot', 1, 0, 2, 1),
('Eliminar chat', 1, 1, 'http://localhost:5000/api/Chats/Delete', '&#x1F5D1;&#xFE0F;', 1, 'Eliminar un chat bot', 1, 0, 2, 1),
('Crear flujo', 2, 1, 'http://localhost:5000/api/Flows/Create', '&#x1F195;', 1, 'Crear un nodo o un flujo', 1, 0, 2, 1),
('Editar flujo', 2, 1, 'http://localhost:5000/api/Flows/Update', '&#x270F;&#xFE0F;', 1, 'Editar un nodo o un flujo', 1, 0, 2, 1),
('Eliminar flujo', 2, 1, 'http://localhost:5000/api/Flows/Delete', '&#x1F5D1;&#xFE0F;', 1, 'Eliminar un nodo o un flujo', 1, 0, 2, 1),
('Dar acceso', 3, 1, 'http://localhost:5000/api/Access/Create', '&#x2705;', 1, 'Dar acceso a un flujo', 1, 0, 2, 1),
('Quitar acceso', 3, 1, 'http://localhost:5000/api/Access/Delete', '&#x26D4;', 1, 'Quitar el acceso a un flujo', 1, 0, 2, 1);

-- The same nodes and flows in English (Language_ID 2): nodes 12 to 14, then their flows.
INSERT INTO "T_Flows" ("Name", "Parent", "Category", "Endpoint", "Emoji", "Status", "Prefix", "Chat_ID", "Restriction", "Global", "Language_ID") VALUES
('Bots', 0, 0, NULL, '&#x1F916;', 1, 'Chat bot options', 1, 0, 2, 2),
('Flows', 0, 0, NULL, '&#x1F500;', 1, 'Flow options', 1, 0, 2, 2),
('Access', 0, 0, NULL, '&#x1F511;', 1, 'Access options', 1, 0, 2, 2);

INSERT INTO "T_Flows" ("Name", "Parent", "Category", "Endpoint", "Emoji", "Status", "Prefix", "Chat_ID", "Restriction", "Global", "Language_ID") VALUES
('Create bot', 12, 1, 'http://localhost:5000/api/Chats/Create', '&#x1F195;', 1, 'Create a chat bot', 1, 0, 2, 2),
('Edit bot', 12, 1, 'http://localhost:5000/api/Chats/Update', '&#x270F;&#xFE0F;', 1, 'Edit a chat bot', 1, 0, 2, 2),
('Delete bot', 12, 1, 'http://localhost:5000/api/Chats/Delete', '&#x1F5D1;&#xFE0F;', 1, 'Delete a chat bot', 1, 0, 2, 2),
('Create flow', 13, 1, 'http://localhost:5000/api/Flows/Create', '&#x1F195;', 1, 'Create a node or a flow', 1, 0, 2, 2),
('Edit flow', 13, 1, 'http://localhost:5000/api/Flows/Update', '&#x270F;&#xFE0F;', 1, 'Edit a node or a flow', 1, 0, 2, 2),
('Delete flow', 13, 1, 'http://localhost:5000/api/Flows/Delete', '&#x1F5D1;&#xFE0F;', 1, 'Delete a node or a flow', 1, 0, 2, 2),
('Give access', 14, 1, 'http://localhost:5000/api/Access/Create', '&#x2705;', 1, 'Give access to a flow', 1, 0, 2, 2),
('Remove access', 14, 1, 'http://localhost:5000/api/Access/Delete', '&#x26D4;', 1, 'Remove the access to a flow', 1, 0, 2, 2);
